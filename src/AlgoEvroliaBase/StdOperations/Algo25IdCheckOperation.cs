using System;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoEvroliaBase.StdOperations;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoEvroliaBase.StdOperations {
    /// <summary>
    /// define an STD algorithm IO operation for SPI Algorithms checking the Device ID
    /// </summary>
    [Serializable]
    public class Algo25IdCheckOperation : IRun, IOperation {
        
        //////
        /// Define the file initialized external logger - points to Log4Net Logger
        //////
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        //////
        /// Save a runtime copy of the interface to the API
        //////
        private IAlgoApi _api;

        //////
        /// the persistent (serializable) set of parameters that describe the algorithm
        //////
        private StdSpiAlgorithmSettings _parms;

        /// <summary>
        /// ID Check cannot be switched off as optional, and it does not modify the device, so it is
        /// safe to run before any programming.
        /// </summary>
        public bool Optional {
            get { return false; }
            }

        public bool Enabled {
            get {
                return this._enabled;
                }
            set {
                this._enabled = value;
                }
            }

        public string Name {
            get { return "ID Check"; }
            }

        public bool ModifiesDevice {
            get { return false; }
            }

        /// <summary>
        /// The ID check runs serially.
        /// </summary>
        public bool RunSerial {
            get { return true; }
            }
        private bool _enabled = true;


        /// <summary>
        /// Constructor
        /// </summary>
        public Algo25IdCheckOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters) {
            this._api = api;
            this._parms = parameters;
            }

        public void Run() {
            apiResponseDetails idApiResponse;

            // The command interface is reset first so the ID read starts from a known state,
            // whatever a previous operation left behind.
            this._api.ResetCommandInterface();

            // validate the length of the identifier ist non-zero
            uint length = (uint) this._parms.ChipId.Length;
            // An empty ChipId would make the device read and compare meaningless, so it is
            // rejected before any SPI traffic.
            if (length == 0)
                throw new ViperException(
                    ErrorCodes.DeviceIdError,
                    $"Device ID Error -  ChipId buffer is empty "
                    );
    
            // read the device-specific ID code from the device
            idApiResponse = this._api.ReadSpecialMemory(new byte[] { 0xAB, 0xFF, 0xFF }, length, 10, 0);
    
            // create a message containing the identifier string
            Logger.Info(this._api.CreateStringFromBuffer("ID String: ", idApiResponse.ResponseData));
    
            // validate the ID read from the device
            if (idApiResponse.Status != 0)
                throw new ViperException(
                    ErrorCodes.DeviceIdError,
                    $"Device ID Error !!! "
                    );
    
            // The checks run in order: transfer status, then length, then content. SequenceEqual
            // is only reached when both buffers have the same length, so a mismatch there always
            // means different bytes.
            if (idApiResponse.ResponseData.Length != length)
                throw new ViperException(
                    ErrorCodes.DeviceIdError,
                    $"Device ID Error - unexpected ID length from device - {idApiResponse.ResponseData.Length} !!! "
                    );
    
            // Both the expected and the received buffers go into the message so a wrong part can
            // be told apart from a failed read in the log.
            if (!idApiResponse.ResponseData.SequenceEqual(this._parms.ChipId))
                throw new ViperException(
                    ErrorCodes.DeviceIdError,
                    $"Device ID Error -  {this._api.CreateStringFromBuffer("Expected: ", this._parms.ChipId)} -  {this._api.CreateStringFromBuffer("From Chip: ", idApiResponse.ResponseData)} !!! "
                    );
            }

        /// <summary>
        /// Validate and Test always return false, and Get, Put, PutData and GetData always return
        /// null; this operation only acts through Run.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors) {
            return (false);
            }

        public virtual bool Test(Collection<DriverValidationError> errors) {
            return (false);
            }

        public string Get(string msg) {
            return (null);
            }

        public string Put(string cmd) {
            return (null);
            }

        public byte[] PutData(byte[] dat) {
            return (null);
            }

        public byte[] GetData(byte[] dat) {
            return (null);
            }
    }
}
