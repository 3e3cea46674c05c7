// Stand-in for the device programmer's host program: it does the host's part of a job and no more.
// It creates a driver of AlgoMtc25, puts the socket stand-in behind its FpgaApi, shows the part's
// description, builds the queue for a flow with every region enabled and runs it step by step.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AlgoApi;
using AlgoEvroliaBase;
using AlgoMtc25;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace Host {
    public class JobRunner {
        public const string Usage = "usage: DRIVER FLOW [--image FILE] [--read FILE] [--socket FILE] [--id HEX] [--status HEX] [--process NAME] [--bce NAME] [--disable NAMES]";

        private readonly TextWriter _output;
        private readonly BaseAlgo _driver;
        private readonly Eeprom25Socket _socket;
        private readonly byte[] _readData;

        private JobRunner(TextWriter output, BaseAlgo driver, Eeprom25Socket socket) {
            this._output = output;
            this._driver = driver;
            this._socket = socket;
            this._readData = new byte[socket.Image.Length];
            }

        /// <summary>
        /// runs the job that the arguments name: 0 when it passed, 1 when it failed, 2 for arguments
        /// that can't be taken
        /// </summary>
        public static int Run(string[] args, TextWriter output) {
            JobRunner runner;
            ExecutionFlowType flow;
            Dictionary<string, string> options;
            try {
                if (args.Length < 2 || args.Length % 2 != 0)
                    throw new ArgumentException(Usage);
                options = Enumerable.Range(1, args.Length / 2 - 1).ToDictionary(i => args[2 * i], i => args[2 * i + 1]);
                BaseAlgo driver = (BaseAlgo)Activator.CreateInstance(typeof(Algo25).Assembly.GetType("AlgoMtc25." + args[0], true));
                flow = Enum.Parse<ExecutionFlowType>(args[1]);
                if (options.TryGetValue("--process", out string process))
                    driver.JobProcessEnum = Enum.Parse<BaseAlgo.JobProcess>(process);
                if (options.TryGetValue("--bce", out string bce))
                    driver.JobBceProcessEnum = Enum.Parse<BaseAlgo.JobBceProcess>(bce);

                int size = (int)(driver.PageSize * driver.NumUserPages);
                byte[] memory = options.TryGetValue("--socket", out string socketFile) && File.Exists(socketFile)
                                    ? File.ReadAllBytes(socketFile)
                                    : Enumerable.Repeat((byte)0xFF, size).ToArray();
                var socket = new Eeprom25Socket(
                    memory,
                    Convert.FromHexString(options.GetValueOrDefault("--id", "")),
                    Convert.ToByte(options.GetValueOrDefault("--status", "0"), 16));
                socket.Image = Enumerable.Repeat((byte)0xFF, size).ToArray();
                if (options.TryGetValue("--image", out string imageFile)) {
                    byte[] image = File.ReadAllBytes(imageFile);
                    if (image.Length > size)
                        throw new ArgumentException($"{imageFile} holds {image.Length} bytes, more than the part's {size}");
                    image.CopyTo(socket.Image, 0);
                    }
                driver.DutId = 1;
                driver.FpgaApi = socket;
                driver.Init();
                runner = new JobRunner(output, driver, socket);
                }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IOException || e is TypeLoadException) {
                output.WriteLine(e.Message);
                return 2;
                }

            runner.Describe();
            int result = runner.RunJob(flow, options.GetValueOrDefault("--disable", "").Split(','));
            if (options.TryGetValue("--socket", out string partFile))
                File.WriteAllBytes(partFile, runner._socket.Memory);
            if (options.TryGetValue("--read", out string readFile))
                File.WriteAllBytes(readFile, runner._readData);
            return result;
            }

        private void Describe() {
            var errors = new Collection<DriverValidationError>();
            bool valid = this._driver.Validate(ref errors);
            this._output.WriteLine($"Driver:      {this._driver.GetType().Name} - {this._driver.Name}, {this._driver.DriverFeature}");
            this._output.WriteLine($"Part:        {this._driver.DeviceMenuName}, {this._driver.MemorySize}, {this._driver.PageSize * this._driver.NumUserPages} bytes");
            this._output.WriteLine($"Part names:  {string.Join(", ", this._driver.PartNames)}");
            this._output.WriteLine($"Adapters:    {string.Join(", ", this._driver.AdapterIds)}");
            this._output.WriteLine($"Driver id:   0x{this._driver.DriverId:X}");
            this._output.WriteLine($"Device info: {this._driver.CollectDeviceInfo()}");
            this._output.WriteLine($"Validate:    {valid}, {errors.Count} errors");
            this._output.WriteLine(this._driver.FootNotes);
            }

        private int RunJob(ExecutionFlowType flow, string[] disabled) {
            foreach (IOperation operation in this._driver.MemoryRegions.SelectMany(region => region.Operations))
                if (disabled.Contains(operation.Name))
                    operation.Enabled = false;
            try {
                Queue<DriverOperation> queue = ((IDriverOperationQueue)this._driver).ConstructOperationQueue(
                    flow, Enumerable.Range(0, this._driver.MemoryRegions.Count).ToArray());
                this._output.WriteLine($"Job:         {flow}, {queue.Count} steps");
                this.RunOperation("PowerUp", this._driver.PowerUp);
                try {
                    foreach (DriverOperation step in queue)
                        this.RunStep(step);
                    }
                finally {
                    this.RunOperation("PowerDown", this._driver.PowerDown);
                    }
                this._output.WriteLine("PASSED");
                return 0;
                }
            catch (ViperException e) {
                this._output.WriteLine($"FAILED {e.ErrorCode}: {e.Message}");
                return 1;
                }
            }

        private void RunOperation(string stepType, IOperation operation) {
            this._output.WriteLine($"{stepType}: {operation.Name}");
            ((IRun)operation).Run();
            }

        private void RunStep(DriverOperation step) {
            DriverOperationType type = step.OperationType;
            if (type == DriverOperationType.RunOnce || type == DriverOperationType.PreRegOperation || type == DriverOperationType.RunEraseOperation) {
                this.RunOperation(type.ToString(), step.Operation);
                return;
                }
            foreach (IMemoryRegion region in step.EnabledRegions.Select(index => this._driver.MemoryRegions[index])) {
                this._output.WriteLine($"{type}: {region.Name}");
                switch (type) {
                    case DriverOperationType.VerifyRegion:
                        this.RunRegionOperation(region, "Verify", this._socket.Image);
                        break;
                    case DriverOperationType.ReadWholeRegion:
                        this.RunRegionOperation(region, "Read", this._readData);
                        break;
                    case DriverOperationType.Erase:
                        this.RunRegionOperation(region, "Erase", this._socket.Image);
                        break;
                    case DriverOperationType.BlankCheckRegion:
                        byte[] data = new byte[this._readData.Length];
                        int used = this.RunRegionOperation(region, "Read", data) ? Array.FindIndex(data, b => b != region.BlankValue) : -1;
                        if (used >= 0)
                            throw new ViperException(AlgoFoundation.ErrorCodes.MeasurementError, $"{region.Name} is not blank at 0x{used:X}");
                        break;
                    case DriverOperationType.MacroOperation:
                        foreach (IOperation operation in region.Operations)
                            this.RunRegionOperation(region, operation.Name, operation is IProduceData ? this._readData : this._socket.Image);
                        break;
                    default:
                        this.RunRegionOperation(region, "Program", this._socket.Image);
                        break;
                    }
                }
            }

        /// <summary>
        /// runs the region's operation of that name over the whole region, in sub-ranges no larger
        /// than its MaxSubRangeSize feature; false when the region has no such operation enabled
        /// </summary>
        private bool RunRegionOperation(IMemoryRegion region, string name, byte[] data) {
            IOperation operation = region.Operations.FirstOrDefault(o => o.Name == name);
            if (operation == null || !operation.Enabled) {
                this._output.WriteLine($"  {name}: {(operation == null ? "none in this region" : "disabled, skipped")}");
                return false;
                }
            long sliceSize = region.SliceSizeBytes;
            long rangeSlices = region.Features.TryGetValue("MaxSubRangeSize", out string max) ? long.Parse(max) / sliceSize : region.NumberOfSlices;
            var consumer = operation as IConsumeData;
            var producer = operation as IProduceData;
            consumer?.BeginRange(region, 0);
            producer?.BeginRange(region, 0);
            for (long first = 0; first < region.NumberOfSlices; first += rangeSlices) {
                var slice = new MultiSlice(first, Math.Min(rangeSlices, region.NumberOfSlices - first), sliceSize);
                this._output.WriteLine($"  {name} 0x{first * sliceSize:X}, 0x{slice.Length:X} bytes");
                if (consumer != null) {
                    Array.Copy(data, first * sliceSize, slice.Data, 0, slice.Length);
                    consumer.BeginWrite(slice);
                    consumer.EndWrite(slice);
                    }
                else {
                    producer.Read(slice);
                    Array.Copy(slice.Data, 0, data, first * sliceSize, slice.Length);
                    }
                }
            consumer?.EndRange();
            producer?.EndRange();
            return true;
            }
        }

    public class MultiSlice : IMultiSlice {
        public MultiSlice(long sliceOffset, long numberOfSlices, long sliceSize) {
            this.SliceOffset = sliceOffset;
            this.NumberOfSlices = numberOfSlices;
            this.Data = new byte[numberOfSlices * sliceSize];
            }

        public long SliceOffset { get; }
        public long NumberOfSlices { get; }
        public long Length => this.Data.Length;
        public byte[] Data { get; }
        }
    }
