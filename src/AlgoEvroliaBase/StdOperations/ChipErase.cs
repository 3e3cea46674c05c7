using System;
using AlgoApi;

namespace AlgoEvroliaBase.StdOperations {
    /// <summary>
    /// erases the whole part: write enable, then chip erase, bounded by the erase timeout
    /// </summary>
    [Serializable]
    public class ChipErase : StdSpiOperation {
        public ChipErase(IAlgoApi api, StdSpiAlgorithmSettings parameters) : base("Chip Erase", api, parameters) {
            }

        public override void Run() {
            this.Send(new byte[] { 0x06 }, 0, this.Parms.BusyTimeoutMs);
            this.Send(new byte[] { 0xC7 }, 0, this.Parms.EraseTimeoutMs);
            }
        }
    }
