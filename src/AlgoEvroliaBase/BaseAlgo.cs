using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoEvroliaBase {
    /// <summary>
    /// the base of the algorithm drivers: the description of the part that the host shows, the
    /// values a driver copies into its StdSpiAlgorithmSettings, and the operations it registers in
    /// Init for the host to queue and run
    /// </summary>
    public abstract class BaseAlgo {

        /// <summary>
        /// the job's process, chosen by the host; 0 is the erasing one
        /// </summary>
        public enum JobProcess {
            AlwaysErase,
            AutomaticallyCheckBlank
            }

        /// <summary>
        /// the blank check / erase / program dropdown of the host
        /// </summary>
        public enum JobBceProcess {
            Blank,
            BlankCheck,
            Program,
            Erase,
            EraseAndProgram,
            BlankCheckEraseAndProgram
            }

        /// <summary>
        /// the mode a queue is built for, kept in the settings for the operations
        /// </summary>
        public enum JobOperation {
            None,
            AutoDetect,
            EraseAndProgram,
            NormalEraseProgramVerify,
            NormalProgramVerify,
            Disable
            }

        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public byte AlgoTypeVersion { get; set; }
        public ushort Version { get; set; }
        public byte AlgoFlavor { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public ulong DriverId { get; set; }
        public string Keywords { get; set; }
        public uint DeviceId { get; set; }
        public string MemorySize { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public List<string> PartNames { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public List<string> AdapterIds { get; set; }
        public string[] PinResourceFilter { get; set; }
        public string FootNotes { get; set; }

        public long PageSize { get; set; }
        public long NumUserPages { get; set; }
        public ClockFrequency ClockSpeed { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public int DataWidth { get; set; }
        public int DataMode { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public int EraseTimeoutMs { get; set; }
        public byte[] ChipId { get; set; } = new byte[0];
        public byte BlankState { get; set; } = 0xFF;
        public byte StatusRegisterMask { get; set; }

        /// <summary>
        /// set by the host before Init
        /// </summary>
        public int DutId { get; set; }
        public IAlgoApi FpgaApi { get; set; }
        public Enum JobProcessEnum { get; set; } = JobProcess.AutomaticallyCheckBlank;
        public Enum JobBceProcessEnum { get; set; } = JobBceProcess.Blank;

        public IMemoryRegion Flash { get; set; }
        public List<IMemoryRegion> MemoryRegions { get; } = new List<IMemoryRegion>();
        public IOperation PowerUp { get; set; }
        public IOperation PowerDown { get; set; }
        public IOperation EraseOperation { get; set; }
        public List<IOperation> PreRegionOperations { get; } = new List<IOperation>();
        public List<IOperation> PreRegionOperationsSet2 { get; } = new List<IOperation>();
        public List<IOperation> PostRegionOperations { get; } = new List<IOperation>();
        public List<IOperation> PostRegionOperationsSet2 { get; } = new List<IOperation>();

        public abstract void Init();

        public abstract string CollectDeviceInfo();

        public abstract bool Validate(ref Collection<DriverValidationError> errors);

        /// <summary>
        /// packs the device id and the three version fields into one id, each in bits of its own
        /// </summary>
        protected ulong CalculateDriverId(uint deviceId, ushort version, byte algoTypeVersion, byte algoFlavor) {
            return ((ulong)deviceId << 32) | ((ulong)version << 16) | ((ulong)algoTypeVersion << 8) | algoFlavor;
            }

        protected List<string> CreateAdapterListFromAdapterString(string adapters) {
            return SplitList(adapters);
            }

        protected List<string> CreatePartNamesListFromPartNamesString(string partNames) {
            return SplitList(partNames);
            }

        /// <summary>
        /// validates every operation of every list; true when none of them added an error
        /// </summary>
        protected bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IOperation>[] operationLists) {
            int errorCount = errors.Count;
            foreach (IOperation operation in operationLists.SelectMany(list => list))
                operation.Validate(errors);
            return errors.Count == errorCount;
            }

        private static List<string> SplitList(string list) {
            return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            }
        }
    }
