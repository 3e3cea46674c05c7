using System;
using System.Collections.ObjectModel;
using AlgoApi;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoEvroliaBase.StdOperations {
    /// <summary>
    /// the common part of the std operations that run once through the API: a failed transfer is
    /// reported with a ViperException
    /// </summary>
    [Serializable]
    public abstract class StdSpiOperation : IRun, IOperation {

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        protected readonly IAlgoApi Api;
        protected readonly StdSpiAlgorithmSettings Parms;

        protected StdSpiOperation(string name, IAlgoApi api, StdSpiAlgorithmSettings parameters) {
            this.Name = name;
            this.Api = api;
            this.Parms = parameters;
            }

        public string Name { get; }

        public bool Enabled { get; set; } = true;

        public abstract void Run();

        public bool Validate(Collection<DriverValidationError> errors) {
            return (true);
            }

        protected void Check(spiApiResponse response) {
            if (response.Fail)
                throw new ViperException(ErrorCodes.AlgoCommunicationError, $"{this.Name}: {response.ResponseString}");
            }

        /// <summary>
        /// sends an SPI command and returns the length bytes read back
        /// </summary>
        protected byte[] Send(byte[] command, uint length, int timeoutMs) {
            apiResponseDetails response = this.Api.ReadSpecialMemory(command, length, (uint)timeoutMs, 0);
            if (response.Status != 0)
                throw new ViperException(ErrorCodes.AlgoCommunicationError, $"{this.Name}: command 0x{command[0]:X2} - {response.ResponseString}");
            return response.ResponseData;
            }
        }
    }
