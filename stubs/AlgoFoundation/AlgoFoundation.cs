// Stand-in for the host program's AlgoFoundation library: the error codes, part enumerations,
// versioning and device-description types that the drivers name, with only the members they use.
namespace AlgoFoundation {
    public enum ErrorCodes {
        DeviceIdError,
        AlgoCommunicationError,
        MeasurementError,
        NoRegionsEnabled,
        ViperDriverSoftwareError
        }

    public enum ManufacturerList {
        Microchip
        }

    /// <summary>
    /// SPI clock in kHz
    /// </summary>
    public enum ClockFrequency {
        Mhz4 = 4000,
        Frequency6000kHz = 6000
        }

    /// <summary>
    /// supply of the part in mV
    /// </summary>
    public enum VoltageLevel {
        Voltage3300 = 3300,
        Tenths3300mV = 3300
        }

    public class AlgoVersioning {
        }

    public class Info {
        }

    /// <summary>
    /// the description of a device image that CollectDeviceInfo hands to the host as JSON
    /// </summary>
    public class ImageDescription<TBlockRetry, TDeviceData, TMemoryParam> {
        public ImageDescription(TBlockRetry blockRetry, TDeviceData deviceData, TMemoryParam memoryParam) {
            this.BlockRetry = blockRetry;
            this.DeviceData = deviceData;
            this.MemoryParam = memoryParam;
            }

        public TBlockRetry BlockRetry { get; }
        public TDeviceData DeviceData { get; }
        public TMemoryParam MemoryParam { get; }
        }
    }
