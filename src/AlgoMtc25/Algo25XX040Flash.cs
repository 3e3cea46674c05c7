/*
 * Defines the flash memory region for the 25XX040 part and the three slice operations (program,
 * read and verify) that act on it through the SPI API. The region constructor passes the page size
 * and blank state from the shared settings to the MemoryRegionV4 base and registers the operations
 * in write, read, verify order. All three operations share one settings object and one API
 * reference. Each one sets bit 3 of its command's instruction when the slice's starting byte
 * offset reaches 256. The read operation needs BeginRange to run before Read, and any failed API
 * response becomes a ViperException that carries the region name.
 */
using System;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoMtc25 {
    public class Algo25XX040FlashOperation : MemoryRegionV4 {

        /// <summary>
        /// The page size comes from the parameters object, so the region's page size matches the
        /// SliceSize that the write and verify operations report.
        /// </summary>
        public Algo25XX040FlashOperation(string name, long numUserPages, System.Collections.Generic.IDictionary<string, string> regionFeature, 
                                             AlgoApi.IAlgoApi api, AlgoEvroliaBase.StdSpiAlgorithmSettings parameters, 
                                             AlgoApi.SQspiCommandParameters readCommand, 
                                             AlgoApi.SQspiCommandParameters writeCommand)
            : base(name, numUserPages, parameters.PageSize, 0, parameters.BlankState, 0x100, false, 0, regionFeature) {
            this.Operations.Add(new FlashWriteOperation(api, parameters, writeCommand, name));
            this.Operations.Add(new FlashReadOperation(api, parameters, readCommand, name));
            // Verify is given the read command, so verification uses the same read opcode and
            // framing as FlashReadOperation.
            this.Operations.Add(new FlashVerifyOperation(api, parameters, readCommand, name));
            }
        }

    [Serializable]
    public class FlashWriteOperation : IConsumeData {

        //////
        /// the parameters that define this operation
        //////
        private AlgoEvroliaBase.StdSpiAlgorithmSettings _parms;

        //////
        /// save a local reference to the FpgaInterface
        //////
        private AlgoApi.IAlgoApi _api;
        private readonly AlgoApi.SQspiCommandParameters _writeCommand;
        private readonly String _regionName;

        //////
        /// Operation Implementation 
        //////
        public string Name { get { return ("Program"); } }
        public bool Optional { get { return (true); } }
        public bool Enabled { get; set; }
        public bool ModifiesDevice { get { return (true); } }

        /// <summary>
        /// Each slice is one page. With the 8-byte page set by the algorithm, a slice holds 8
        /// bytes.
        /// </summary>
        public long SliceSize {
            get { 
                return (this._parms.PageSize);
                }
            }

        //////
        /// constructor 
        //////
        public FlashWriteOperation(AlgoApi.IAlgoApi api, AlgoEvroliaBase.StdSpiAlgorithmSettings parameters, AlgoApi.SQspiCommandParameters writeCommand, string regionName) {
            this._parms = parameters;
            this._api = api;
            this._writeCommand = writeCommand;
            this._regionName = regionName;
            this.Enabled = true;
            }

        public void BeginRange(IMemoryRegion region, long startSliceIndex) {
            }

        /// <summary>
        /// Starts programming NumberOfSlices pages from SliceOffset. SliceOffset counts pages, so
        /// it is multiplied by PageSize to get the byte address that the test compares with 256.
        /// </summary>
        public void BeginWrite(IMultiSlice slice) {
            AlgoApi.SQspiCommandParameters wcmd = this._writeCommand;

            // Determined experimentally - when there is a change from using lower 3-bytes of address field to also using MSB then set the flag - other solutions caused no flash content error in logs
            if (slice.SliceOffset * this._parms.PageSize >= 256) {
                // The command setup gives one address byte, which reaches offsets 0 to 255 only,
                // so higher offsets are flagged through instruction bit 3. Example: PageSize 8 and
                // SliceOffset 32 give byte offset 256, and opcode 2 becomes 10 (0x0A). SliceOffset
                // 31 gives 248, and the opcode is left unchanged.
                wcmd.Instruction |= 1 << 3; //set MSB of address field
                }

            // The page count, page size and start offset are all in page units, except pageSize,
            // which is in bytes. The API works out the byte span from these.
            AlgoApi.spiApiResponse rsp = this._api.BeginWriteData(
                wcmd,
                slice.NumberOfSlices,       // numPages:
                this._parms.PageSize,       // pageSize:
                slice.SliceOffset           // startOffset:
                );

            // A failed start is reported as a communication error with the page offset where it
            // began. Nothing is written to the log here.
            if (rsp.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.AlgoCommunicationError, $"{this._regionName} Program: {slice.SliceOffset} - {rsp.ResponseString}");
            }

        public void EndWrite(IMultiSlice slice) {
            // Completes the transfer started in BeginWrite by waiting on EndVerifyData with 9000.
            // EndWrite must follow a successful BeginWrite for the same slice.
            AlgoApi.spiApiResponse rsp = this._api.EndVerifyData(9000);
    
            // ResponseValue is printed as eight hex digits. For example, a value of 31 appears as
            // "Status:0x0000001F".
            if (rsp.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.AlgoCommunicationError, $"{this._regionName} Program {rsp.ResponseString} - Status:0x{rsp.ResponseValue:X8}");
    
            }

        public void EndRange() {
            }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return (false);
            }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return (false);
            }

        public string Get(string msg) {
            return (null);
            }

        protected static readonly DataIO.Logger.DAIOLogger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

        public string Put(string cmd) {
            return (null);
            }
        }

    [Serializable]
    public class FlashVerifyOperation : IConsumeData {

        private AlgoEvroliaBase.StdSpiAlgorithmSettings _parms;
        private AlgoApi.IAlgoApi _api;
        private readonly AlgoApi.SQspiCommandParameters _verifyOnlyCommand;
        private readonly AlgoApi.SQspiCommandParameters _progVerifyCommand;
        private readonly String _regionName;

        public bool Optional { get { return (true); } }
        public bool Enabled { get; set; }
        public string Name { get { return ("Verify"); } }
        public bool ModifiesDevice { get { return (false); } }

        public long SliceSize {
            get { 
                return (this._parms.PageSize);
                }
            }

        //////
        /// constructor 
        //////
        public FlashVerifyOperation(AlgoApi.IAlgoApi api, AlgoEvroliaBase.StdSpiAlgorithmSettings parameters, AlgoApi.SQspiCommandParameters progVerifyCommand, string regionName) {
            this._parms = parameters;
            this._api = api;
            this._progVerifyCommand = progVerifyCommand;
            this._regionName = regionName;
            this.Enabled = true;
            }

        public void BeginRange(IMemoryRegion region, long startSliceIndex) {
            }

        /// <summary>
        /// Starts a compare of NumberOfSlices pages against the device. It uses the same
        /// page-to-byte offset test and bit-3 adjustment as the write path.
        /// </summary>
        public void BeginWrite(IMultiSlice slice) {
            AlgoApi.SQspiCommandParameters vcmd = this._progVerifyCommand;

            // Determined experimentally - when there is a change from using lower 3-bytes of address field to also using MSB then set the flag - other solutions caused no flash content error in logs
            if (slice.SliceOffset * this._parms.PageSize >= 256) {
                vcmd.Instruction |= 1 << 3;   //set MSB of address field
                }
            
            // PageSize is passed both as the page size and as the slice size, because SliceSize
            // returns PageSize.
            AlgoApi.spiApiResponse rsp = this._api.BeginVerifyData(
                vcmd,
                slice.NumberOfSlices,
                this._parms.PageSize,
                this.SliceSize,
                slice.SliceOffset
                );

            // Verify failures use MeasurementError rather than a communication error, so a data
            // mismatch is reported separately from a failed program.
            if (rsp.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.MeasurementError, $"{this._regionName} Verify: {slice.SliceOffset} - {rsp.ResponseString}");
            }

        public void EndWrite(IMultiSlice slice) {
            // Ends the verify started in BeginWrite and raises MeasurementError if the compare or
            // transfer failed.
            AlgoApi.spiApiResponse rsp = this._api.EndVerifyData(9000);

            if (rsp.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.MeasurementError, $"{this._regionName} Verify {rsp.ResponseString}");
            }

        public void EndRange() {
            }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return (false);
            }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return (false);
            }

        public string Get(string msg) {
            return (null);
            }

        public string Put(string cmd) {
            return (null);
            }

        }

    [Serializable]
    class FlashReadOperation : IProduceData {

        //////
        /// save a local reference to the FpgaInterface
        //////
        private AlgoApi.IAlgoApi _api;

        //////
        /// the parameters that define this Flash operation
        //////
        private AlgoEvroliaBase.StdSpiAlgorithmSettings _parms;
        /// <summary>
        /// Stays null until BeginRange stores the region. Read dereferences it, so calling Read
        /// first throws.
        /// </summary>
        private IMemoryRegion _currentRegion;
        /// <summary>
        /// Byte offset of the range start. It is used only in log messages.
        /// </summary>
        private uint _startOffset;
        private long _pageSize;
        private readonly AlgoApi.SQspiCommandParameters _readCommand;
        private readonly String _regionName;

        //////
        /// constructor 
        //////
        public FlashReadOperation(AlgoApi.IAlgoApi api, AlgoEvroliaBase.StdSpiAlgorithmSettings parameters, AlgoApi.SQspiCommandParameters readCommand, string regionName) {
            this._api = api;
            this._parms = parameters;
            this._readCommand = readCommand;
            this._regionName = regionName;
            this._pageSize = parameters.PageSize;
            this.Enabled = true;
            }

        /// <summary>
        /// Reads NumberOfSlices pages starting at page SliceOffset into dataSlice.Data. The two log
        /// lines record the range start and the slice geometry in hex.
        /// </summary>
        public void Read(IMultiSlice dataSlice) {
            Logger.Info("   DUT{0}  ****   {1} Read **** - Read @ 0x{2:X} - Page Size: 0x{3:X} ", this._parms.DutId, this._regionName, this._startOffset, this._pageSize);
            Logger.Info("   DUT{0}  ****   {1} Read **** - Length:0x{2:X}, NumOfSlice:0x{3:X}, SliceOffset:{4:X} ", this._parms.DutId, this._regionName, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);

            AlgoApi.SQspiCommandParameters rcmd = this._readCommand;

            // Determined experimentally - when there is a change from using lower 3-bytes of address field to also using MSB then set the flag - other solutions caused no flash content error in logs
            if ((dataSlice.SliceOffset * this._parms.PageSize) >= 256) {
                rcmd.Instruction |= 1 << 3; //set MSB of address field
                }

            // The bytes per slice come from the region stored in BeginRange. The busy timeout from
            // the settings bounds the wait for data.
            this._api.ReadData(
                rcmd,
                (uint)dataSlice.SliceOffset,
                (uint)dataSlice.NumberOfSlices,
                (uint)this._currentRegion.SliceSizeBytes,
                dataSlice.Data,
                (uint)this._parms.BusyTimeoutMs
                );
            }

        /// <summary>
        /// Stores the region for Read and records the starting byte offset. Example:
        /// startSliceIndex 40 with an 8-byte page gives _startOffset 320 (0x140).
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex) {
            this._currentRegion = region;
            this._startOffset = (uint)(startSliceIndex * this._pageSize);
            Logger.Info("  ****   {0} Read - BeginRange**** : DUT{1} Read @ 0x{2:X} - Page Size: 0x{3:X} ", this._regionName, this._parms.DutId, this._startOffset, this._pageSize);
            }
        
        public void EndRange() {
            }

        /// <summary>
        /// The setter changes _pageSize, which only affects the log output and this getter. The MSB
        /// test in Read still uses _parms.PageSize.
        /// </summary>
        public long SliceSize {
            get {
                return (this._pageSize);
                }
            set {
                this._pageSize = value;
                }
            }
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return (false);
            }

        public bool Optional {
            get { return (true); }
            }
        public bool Enabled { get; set; }

        public string Name {
            get { return ("Read"); }
            }

        public bool ModifiesDevice {
            get { return (false); }
            }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return (false);
            }

        public string Get(string msg) {
            return (null);
            }

        public string Put(string cmd) {
            return (null);
            }
        protected static readonly DataIO.Logger.DAIOLogger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();
        }
    }
