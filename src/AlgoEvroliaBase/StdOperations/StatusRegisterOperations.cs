using System;
using AlgoApi;
using AlgoFoundation;
using ViperExceptions;

namespace AlgoEvroliaBase.StdOperations {
    /// <summary>
    /// writes the status register: write enable, then write status register with the value
    /// </summary>
    [Serializable]
    public class ClearStatusRegister : StdSpiOperation {
        private readonly byte _value;

        public ClearStatusRegister(IAlgoApi api, StdSpiAlgorithmSettings parameters, byte value) : base("Clear Status Register", api, parameters) {
            this._value = value;
            }

        public override void Run() {
            this.Send(new byte[] { 0x06 }, 0, this.Parms.BusyTimeoutMs);
            this.Send(new byte[] { 0x01, this._value }, 0, this.Parms.BusyTimeoutMs);
            }
        }

    /// <summary>
    /// reads the status register back and fails when it differs from the value under the
    /// settings' StatusRegisterMask
    /// </summary>
    [Serializable]
    public class StatusRegister : StdSpiOperation {
        private readonly byte _value;

        public StatusRegister(IAlgoApi api, StdSpiAlgorithmSettings parameters, byte value) : base("Status Register", api, parameters) {
            this._value = value;
            }

        public override void Run() {
            byte status = this.Send(new byte[] { 0x05 }, 1, this.Parms.BusyTimeoutMs)[0];
            Logger.Info("   DUT{0}  Status Register: 0x{1:X2}", this.Parms.DutId, status);
            if (((status ^ this._value) & this.Parms.StatusRegisterMask) != 0)
                throw new ViperException(
                    ErrorCodes.MeasurementError,
                    $"Status Register Error - expected 0x{this._value:X2}, read 0x{status:X2} under mask 0x{this.Parms.StatusRegisterMask:X2}"
                    );
            }
        }
    }
