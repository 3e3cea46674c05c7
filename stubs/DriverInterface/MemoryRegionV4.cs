// Stand-in for the host program's driver base (DataIO.Viper.DriverBase): a memory region of
// numbered slices, with its operations and its features.
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver {
    public class MemoryRegionV4 : IMemoryRegion {
        public MemoryRegionV4(string name, long numberOfSlices, long sliceSizeBytes, long startAddress, byte blankValue,
                              long alignment, bool readOnly, int regionType, IDictionary<string, string> features) {
            this.Name = name;
            this.NumberOfSlices = numberOfSlices;
            this.SliceSizeBytes = sliceSizeBytes;
            this.BlankValue = blankValue;
            this.Features = features;
            }

        public string Name { get; }
        public long NumberOfSlices { get; }
        public long SliceSizeBytes { get; }
        public byte BlankValue { get; }
        public IList<IOperation> Operations { get; } = new List<IOperation>();
        public IDictionary<string, string> Features { get; }
        }
    }
