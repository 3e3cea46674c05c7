/*
 * Wraps the API's power calls as run-once operations: power up logs and applies the settings'
 * IoVoltage and ClockSpeed, and power down switches the part off; a failed response becomes a
 * ViperException through Check.
 */
using System;
using AlgoApi;

namespace AlgoEvroliaBase.StdOperations {
    /// <summary>
    /// powers the part at the settings' voltage and clock
    /// </summary>
    [Serializable]
    public class PowerUpOperation : StdSpiOperation {
        public PowerUpOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters) : base("Power Up", api, parameters) {
            }

        public override void Run() {
            // The casts print each enum's numeric value, in the mV and kHz the text names.
            Logger.Info("   DUT{0}  Power Up: {1} mV, {2} kHz", this.Parms.DutId, (int)this.Parms.IoVoltage, (int)this.Parms.ClockSpeed);
            this.Check(this.Api.PowerUp(this.Parms.IoVoltage, this.Parms.ClockSpeed));
            }
        }

    [Serializable]
    public class PowerDownOperation : StdSpiOperation {
        public PowerDownOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters) : base("Power Down", api, parameters) {
            }

        public override void Run() {
            this.Check(this.Api.PowerDown());
            }
        }
    }
