using System;
using AlgoFoundation;

namespace AlgoEvroliaBase {
    /// <summary>
    /// the persistent (serializable) set of parameters that a driver fills in Init and hands to its
    /// operations
    /// </summary>
    [Serializable]
    public class StdSpiAlgorithmSettings {
        public int DutId { get; set; }
        public long PageSize { get; set; }
        public long NumUserPages { get; set; }
        public ClockFrequency ClockSpeed { get; set; }
        public int DataWidth { get; set; }
        public int DataMode { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public int EraseTimeoutMs { get; set; }
        public byte[] ChipId { get; set; }
        public byte BlankState { get; set; }
        public byte StatusRegisterMask { get; set; }
        public BaseAlgo.JobOperation JobOperation { get; set; }
        }
    }
