using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoEvroliaBase.StdOperations;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

using Newtonsoft.Json;

namespace AlgoMtc25 {
    /// <summary>
    /// define a Standard Flash Algorithm Implementation
    /// </summary>
    public class Algo25XX040 : AlgoEvroliaBase.BaseAlgo, IDriverOperationQueue {

        /// <summary>
        /// constructor loads properties and metadata with a
        /// point-by-point paste from a previous implementation
        /// </summary>
        public Algo25XX040() {

            //////
            /// First set the set of properties - see similar implementation in LogAlgorithms
            //////
            this.Name = "MTC 25XX support";

            this.DriverFeature = "Status Register Support";
            this.ReleaseStatus = DriverReleaseStatus.Productized;
            this.AlgoTypeVersion = 1;
            this.Version = 0;
            this.AlgoFlavor = 0;
            this.Keywords = "Serial NOR Flash";
            // DeviceId is one of the inputs to CalculateDriverId below, so changing it or the
            // version fields changes the driver identity.
            this.DeviceId = 14442;   
            this.MemorySize = "4kBit";
            this.Manufacturer = ManufacturerList.Microchip;
            
            this.DeviceMenuName = "AT25040B-SSHL";
            this.PartNamesString = "AT25040B-SSHL,AT25040B-SSPD";
            this.DevicePackage = "SO8";
            this.AdapterListString = "130102";

            // 8-byte pages times 64 pages gives 512 bytes, which is the 4 kbit part. Program,
            // verify and read all slice by this size.
            this.PageSize = 8;      // for page write operation: 8 bytes per page
            this.NumUserPages = 64; // 25XX040 NumPages=64; 512B
            this.ClockSpeed = ClockFrequency.Mhz4;  // in this implementation the driver does determine what is appropriate
            this.DriverId = this.CalculateDriverId(this.DeviceId, this.Version, this.AlgoTypeVersion, this.AlgoFlavor);
            this.IoVoltage = VoltageLevel.Tenths3300mV; // default to 3.3V
            this.InitTimeoutMs = 3000;  // used in an infrequently called initialization operation
            // This bounds each busy wait during reads.
            this.BusyTimeoutMs = 500;   // Need to allow for worst case program/erase time - allow 50% margin
            // 0xC keeps only bits 3 and 2, BP1 and BP0, when the status register is checked.
            this.StatusRegisterMask = 0xC; // Mask to filter BP0 and BP1

            // The two-cycle read in the footnotes matches the 256-byte address bit switch and the
            // MaxSubRangeSize of 256 set in Init.
            this.FootNotes = "Status Register:\n" +
                             "  Bit        Name                            Settings:\n" +
                             "  3-2       BP[1:0]                           See Protected Area table\n\n" +

                             "Device read: \n" +
                             "  Device must be read in 2 cycles.\n" +
                             "               Read Start Offset      Read Byte Length\n" +
                             "  Read 1           0x0                         0x100\n" +
                             "  Read 2           0x100                     0x100";

            // the pin resource filter is defined as the set of problem resources that are not (or
            // cannot be) referenced by this algorithm.  Peripheral function resource names that are 
            // have the name of a known device-specific function are added automatically (i.e. SCK, etc.)
            this.PinResourceFilter =
                new[] {
                    "EX1",      // pin 5: LOGIC8 // pin 10: _HOLD
                    "EX9",      // pin 4: LOGIC5 // pin 2: CSB
                    "EX10",     // pin 6: LOGIC9 // pin 1: NC
                    "EX11",     // pin 3: LOGIC13 // pin 3: NC
                    "EX12",     // pin 6: LOGIC15 // pin 6: SCK
                    "EX18",     // pin 5_B: LOGIC23 // pin 5: SI
        };

            // operation-specific enumerator for OperationType: Blank Measure OperationType: Yield Measure should default to this value
            this.JobBceProcessEnum = AlgoEvroliaBase.BaseAlgo.JobBceProcess.Blank;

            //////
            /// Second concern - set up a technical implementation of the algorithm
            /// Operations to be performed - define referencess to the constituent objects
            //////
            this.AlgoVersioning = new AlgoVersioning();
            }

        public Algo25XX040FlashOperation Flash { get; set; }

        public Enum JobBceProcessEnum { get; set; }

        public AlgoEvroliaBase.StdSpiAlgorithmSettings Parameters { get; set; }

        //////
        /// Init Operation - define and construct the constituent operations
        //////
        public override void Init() {

            // Build LIST of supported adapters from string
            this.AdapterIds = this.CreateAdapterListFromAdapterString(this.AdapterListString);

            // build List of available part Names from string (used to be defined by .gda version)
            this.PartNames = this.CreatePartNamesListFromPartNamesString(this.PartNamesString);

            // these command structures implement Standard Read and Page Programming commands
            AlgoApi.SQspiCommandParameters readCommand = new AlgoApi.SQspiCommandParameters(
                                                              "Normal Read", // the name of the command instantiation
                                                              3, // instruction field - defines the op-code for an opcode-driven instruction framework
                                                              1, // command bits per clock
                                                              1, // address bits per clock
                                                              1, // data bits per clock
                                                              1, // address byte count
                                                              0, // dummy byte count
                                                              0 // dummy clocks
                                                              );         

            // The program opcode is 2. The five extra trailing values are passed through to the
            // command as given.
            AlgoApi.SQspiCommandParameters writeCommand = new AlgoApi.SQspiCommandParameters(
                                                              "Page Programming", // the name of the command instantiation
                                                              2, // instruction field - defines the op-code for an opcode-driven instruction framework
                                                              1, // command bits per clock
                                                              1, // address bits per clock
                                                              1, // data bits per clock
                                                              1, // address byte count
                                                              0, // dummy byte count
                                                              0, // dummy clocks
                                                              5,
                                                              6,
                                                              252,
                                                              0,
                                                              255
                                                              );

            // The parameters used for this implementation
            this.Parameters = new AlgoEvroliaBase.StdSpiAlgorithmSettings()
                                  {
                                  DutId = this.DutId,
                                  PageSize = this.PageSize,
                                  NumUserPages = this.NumUserPages,
                                  ClockSpeed = this.ClockSpeed,
                                  DataWidth = this.DataWidth,
                                  DataMode = this.DataMode,
                                  IoVoltage = this.IoVoltage,
                                  InitTimeoutMs = this.InitTimeoutMs,
                                  BusyTimeoutMs = this.BusyTimeoutMs,
                                  EraseTimeoutMs = this.EraseTimeoutMs,
                                  ChipId = this.ChipId,
                                  BlankState = this.BlankState,
                                  StatusRegisterMask = this.StatusRegisterMask
                                  };

            // The most important memory space is the user space
            // the formal region constructor declares a value for MMax
            // MaxSubRangeSize is described as non-essential and set here
            System.Collections.Generic.IDictionary<string, string> regionFeatures = new Dictionary<string, string>();
            // A sub-range of 256 bytes is one half of the 512-byte array, so no sub-range crosses
            // the upper address bit boundary.
            regionFeatures.Add("MaxSubRangeSize", "256");
            this.Flash = new Algo25XX040FlashOperation(
                                   "Flash",
                                   this.NumUserPages,
                                   regionFeatures,
                                   this.FpgaApi,
                                   this.Parameters,
                                   readCommand,
                                   writeCommand
                                   );
            // Flash becomes region index 0. The queue builder tests enabledRegions for 0.
            this.MemoryRegions.Add(this.Flash);

            // define the power up, power down operations
            this.PowerUp = new PowerUpOperation(this.FpgaApi, this.Parameters);
            this.PowerDown = new PowerDownOperation(this.FpgaApi, this.Parameters);

            // add other Pre- and Post- operations
            this.PreRegionOperations.Add(new ClearStatusRegister(this.FpgaApi, this.Parameters, 0));
            this.PostRegionOperations.Add(new StatusRegister(this.FpgaApi, this.Parameters, 0));
            }

        //////
        /// CollectDeviceInfo
        //////
        public override string CollectDeviceInfo(){
            // The output is always {"BlockRetry":1,"DeviceData":{},"MemoryParam":{}}. Empty
            // anonymous objects serialize as {}.
            var deviceInfo = new { BlockRetry = 1, DeviceData = new { }, MemoryParam = new { } };
            return JsonConvert.SerializeObject(deviceInfo);
        }

        /// <summary>
        ///  The purpose of the Operation Queue is to provide an ordered list of the operations handled by the 
        ///  algorithm. As such, this method loads the queue with appropriate entries.
        ///  This method can be customized to create many different flows based on the needs of the algorithm
        ///  However, this algorithm has a simple flow and it is just built in this method.
        /// </summary>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions) {
            var opQueue = new Queue<DriverOperation>();

            //////
            /// determine common but misleading way that CBCE and BCE modes are actually defined
            /// Because of the defs and this implementation, these modes are actally equivalent.
            /// BCE means check for blank before performing actual operations on the section of memory
            /// CBCE does exactly the same thing - there is no implementation of CBCE at this
            /// time.  If that should change, this will cause a big mess to clean up.
            //////
            int procType = Convert.ToInt32(this.JobProcessEnum); //-- this is because the define encoding is not in the standard order corresponding to the "process" that it actually is

            //////
            /// establish the flow order of the operations based on the way that we are configured
            //////
            if (type == ExecutionFlowType.Normal) {
                //////
                /// Normal flow makes some assumption about whether to perform Erase opertion as Pre-Region
                /// or erase as an Erase operation and then the Program and Verify operations are after
                //////

                //////
                /// Define the command interfaces
                //////
                this.Parameters.JobOperation = (procType == 0) ? JobOperation.NormalEraseProgramVerify : JobOperation.NormalProgramVerify;

                //enqueue any pre-region operations that depend on job type
                if (this.Parameters.JobOperation == JobOperation.NormalEraseProgramVerify)
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegOperation, this.PreRegionOperations[0], null));

                //////
                /// define the operation command struture as appropriate for this implementation
                //////
                if ((enabledRegions != null) && (enabledRegions.Contains(0))) {
                    // procType 0 enqueues the status clear, erase and program. procType 1 enqueues
                    // program only. Any other value enqueues no region operation, and only the
                    // post-region step remains.
                    switch (procType) {   //-- this is because the define encoding is not in the standard order corresponding to the "process" that it actually is
                        case 0: //Blank Handling
                            opQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, null, enabledRegions));
                            opQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, enabledRegions));
                            break;
                        case 1: //SkipWhenBlank
                            opQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, enabledRegions));
                            break;
                        }
                    }
                }

            else if (type == ExecutionFlowType.MemoryRegionHandling) {
                //////
                /// MemoryRegionHandling flow uses a single operation that performs a range of erase, program, verify
                //////

                //////
                /// Define the command interfaces
                /// 
                this.Parameters.JobOperation = JobOperation.Disable;

                //////
                /// As a result of region handling being asynchronous, this cannot be checked if it is a valid entry.
                /// The scheduler should be responsible for this decision
                //////
                if ((enabledRegions != null) && (enabledRegions.Length > 0)) {
                    //////
                    /// This algorithm defines a single "macro" operation that takes the entire set of operations
                    /// and controls those individually - this is necessary to be consistent with the other
                    /// Macro regions (based on formal regions)
                    //////
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.MacroOperation, null, enabledRegions));
                }
                else {
                    // Region handling needs at least one region, so a null or empty list is a
                    // software error rather than an empty queue.
                    throw new ViperException(ErrorCodes.ViperDriverSoftwareError, "ConstructOperationQueue has been called without a region enabled.");
                    }
                }

            //////
            /// By this time, all the operations are performed in one fashion or another, so do the 
            /// required Post-Region operations based only on the job type
            //////
            opQueue.Enqueue(new DriverOperation(DriverOperationType.RunOnce, this.PostRegionOperations[0], null));

            return opQueue;
            }

        public override bool Validate(ref Collection<DriverValidationError> errors) {

            // Only the pre- and post-region operation sets are validated here.
            return ValidateOperations(
                                   ref errors,
                                   this.PreRegionOperations,
                                   this.PreRegionOperationsSet2,
                                   this.PostRegionOperations,
                                   this.PostRegionOperationsSet2
                                   );
            }
        }
    }
