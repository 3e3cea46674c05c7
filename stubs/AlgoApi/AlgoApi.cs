// Stand-in for the programmer's SPI engine interface (AlgoApi) that the host hands to a driver as
// FpgaApi: the calls and types that the drivers and the std operations use, and no others.
using AlgoFoundation;

namespace AlgoApi {
    public interface IAlgoApi {
        spiApiResponse PowerUp(VoltageLevel ioVoltage, ClockFrequency clockSpeed);
        spiApiResponse PowerDown();
        void ResetCommandInterface();

        /// <summary>
        /// sends the command bytes and reads length bytes back
        /// </summary>
        apiResponseDetails ReadSpecialMemory(byte[] command, uint length, uint timeoutMs, uint dummyClocks);

        string CreateStringFromBuffer(string prefix, byte[] buffer);

        /// <summary>
        /// programs numPages pages of the image buffer, from page startOffset on
        /// </summary>
        spiApiResponse BeginWriteData(SQspiCommandParameters command, long numPages, long pageSize, long startOffset);

        /// <summary>
        /// compares numPages pages of the part with the image buffer, from slice startOffset on
        /// </summary>
        spiApiResponse BeginVerifyData(SQspiCommandParameters command, long numPages, long pageSize, long sliceSize, long startOffset);

        /// <summary>
        /// the result of the last BeginWriteData or BeginVerifyData
        /// </summary>
        spiApiResponse EndVerifyData(uint timeoutMs);

        spiApiResponse ReadData(SQspiCommandParameters command, uint startOffset, uint numSlices, uint sliceSize, byte[] buffer, uint timeoutMs);
        }

    /// <summary>
    /// an SPI command: its opcode and the number of address bytes that follow it
    /// </summary>
    public struct SQspiCommandParameters {
        public SQspiCommandParameters(string name, uint instruction, uint commandBitsPerClock, uint addressBitsPerClock,
                                      uint dataBitsPerClock, uint addressBytes, uint dummyBytes, uint dummyClocks,
                                      uint statusRegClocks = 0, uint statusRegCommand = 0, uint statusRegMaskUpper = 0,
                                      uint statusRegMaskLower = 0, uint statusRegWritePass = 0) {
            this.Instruction = instruction;
            this.AddressBytes = addressBytes;
            }

        public uint Instruction { get; set; }
        public uint AddressBytes { get; }
        }

    public class spiApiResponse {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
        public uint ResponseValue { get; set; }
        }

    public class apiResponseDetails {
        /// <summary>
        /// 0 when the transfer went through
        /// </summary>
        public int Status { get; set; }
        public string ResponseString { get; set; }
        public byte[] ResponseData { get; set; }
        }
    }
