// Stand-in for the host program's driver interface (DataIO.Viper.DriverInterface): the types that a
// driver implements or hands to the host, with only the members that the drivers and the host use.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DataIO.Viper.DriverInterface.Driver {
    public interface IOperation {
        string Name { get; }
        bool Enabled { get; set; }
        bool Validate(Collection<DriverValidationError> errors);
        }

    /// <summary>
    /// an operation the host runs once as a step of its own
    /// </summary>
    public interface IRun {
        void Run();
        }

    /// <summary>
    /// a region operation that takes the host's data, slice by slice (program, verify)
    /// </summary>
    public interface IConsumeData : IOperation {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange();
        }

    /// <summary>
    /// a region operation that hands data to the host, slice by slice (read)
    /// </summary>
    public interface IProduceData : IOperation {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice dataSlice);
        void EndRange();
        }

    /// <summary>
    /// consecutive slices of a region: the offset of the first, their count and their bytes
    /// </summary>
    public interface IMultiSlice {
        long SliceOffset { get; }
        long NumberOfSlices { get; }
        long Length { get; }
        byte[] Data { get; }
        }

    public interface IMemoryRegion {
        string Name { get; }
        long NumberOfSlices { get; }
        long SliceSizeBytes { get; }
        byte BlankValue { get; }
        IList<IOperation> Operations { get; }
        IDictionary<string, string> Features { get; }
        }

    public interface IDriverOperationQueue {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
        }

    /// <summary>
    /// one step of a job: an operation to run, or a kind of region step over the given regions
    /// </summary>
    public class DriverOperation {
        public DriverOperation(DriverOperationType operationType, IOperation operation, int[] enabledRegions = null) {
            this.OperationType = operationType;
            this.Operation = operation;
            this.EnabledRegions = enabledRegions;
            }

        public DriverOperationType OperationType { get; }
        public IOperation Operation { get; }
        public int[] EnabledRegions { get; }
        }

    public enum DriverOperationType {
        RunOnce,
        PreRegOperation,
        RunEraseOperation,
        Erase,
        BlankCheckRegion,
        Program,
        ProgramWholeRegion,
        ProgramRegionWithBlankAndSizeCheck,
        VerifyRegion,
        ReadWholeRegion,
        MacroOperation
        }

    public enum ExecutionFlowType {
        Normal,
        DifferentialFlow,
        ReadOperation,
        MemoryRegionHandling
        }

    public enum DriverReleaseStatus {
        PRODUCTION,
        Productized
        }

    public class DriverValidationError {
        }
    }
