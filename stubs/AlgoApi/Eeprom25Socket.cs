// Stand-in for the programmer hardware: a 25-series SPI EEPROM in the programmer's socket, reached
// through the SPI engine's IAlgoApi. It holds the part's memory, signature and status register, and
// the programmer's image buffer that the host loads; everything it answers comes from those.
using System;
using System.Linq;
using AlgoFoundation;

namespace AlgoApi {
    public class Eeprom25Socket : IAlgoApi {
        private readonly byte[] _signature;
        private bool _powered;
        private bool _writeEnabled;
        private spiApiResponse _last;
        private byte _status;

        public Eeprom25Socket(byte[] memory, byte[] signature, byte status) {
            this.Memory = memory;
            this._signature = signature;
            this._status = status;
            }

        public byte[] Memory { get; }
        /// <summary>
        /// the programmer's buffer, loaded by the host, that programming and verify take their data from
        /// </summary>
        public byte[] Image { get; set; }

        public spiApiResponse PowerUp(VoltageLevel ioVoltage, ClockFrequency clockSpeed) {
            this._powered = true;
            return this.Response(null);
            }

        public spiApiResponse PowerDown() {
            this._powered = false;
            this._writeEnabled = false;
            return this.Response(null);
            }

        public void ResetCommandInterface() {
            this._last = null;
            }

        public apiResponseDetails ReadSpecialMemory(byte[] command, uint length, uint timeoutMs, uint dummyClocks) {
            byte[] data = new byte[0];
            string error = this._powered ? null : "socket is not powered";
            if (error == null) {
                switch (command[0]) {
                    case 0xAB:
                        data = this._signature;
                        break;
                    case 0x05:
                        data = new[] { this._status };
                        break;
                    case 0x06:
                        this._writeEnabled = true;
                        break;
                    case 0x01:
                    case 0xC7:
                        if (!this._writeEnabled) {
                            error = $"command 0x{command[0]:X2} without write enable";
                            break;
                            }
                        this._writeEnabled = false;
                        if (command[0] == 0x01)
                            this._status = command[1];
                        else
                            Array.Fill(this.Memory, (byte)0xFF);
                        break;
                    default:
                        error = $"unknown command 0x{command[0]:X2}";
                        break;
                    }
                }
            return new apiResponseDetails {
                Status = error == null ? 0 : 1,
                ResponseString = error,
                ResponseData = data.Take((int)length).ToArray()
                };
            }

        public string CreateStringFromBuffer(string prefix, byte[] buffer) {
            return prefix + Convert.ToHexString(buffer);
            }

        public spiApiResponse BeginWriteData(SQspiCommandParameters command, long numPages, long pageSize, long startOffset) {
            if (!this._powered)
                return this._last = this.Response("socket is not powered");
            for (long page = startOffset; page < startOffset + numPages; page++) {
                long address = this.Address(command, page * pageSize);
                for (long i = 0; i < pageSize; i++)
                    this.Memory[(address + i) % this.Memory.Length] = this.Image[page * pageSize + i];
                }
            return this._last = this.Response(null);
            }

        public spiApiResponse BeginVerifyData(SQspiCommandParameters command, long numPages, long pageSize, long sliceSize, long startOffset) {
            if (!this._powered)
                return this._last = this.Response("socket is not powered");
            long offset = startOffset * sliceSize;
            long address = this.Address(command, offset);
            for (long i = 0; i < numPages * pageSize; i++) {
                long at = (address + i) % this.Memory.Length;
                if (this.Memory[at] != this.Image[offset + i])
                    return this._last = this.Response($"mismatch at 0x{at:X}: part 0x{this.Memory[at]:X2}, image 0x{this.Image[offset + i]:X2}");
                }
            return this._last = this.Response(null);
            }

        public spiApiResponse EndVerifyData(uint timeoutMs) {
            return this._last ?? this.Response("no transfer was started");
            }

        public spiApiResponse ReadData(SQspiCommandParameters command, uint startOffset, uint numSlices, uint sliceSize, byte[] buffer, uint timeoutMs) {
            if (!this._powered)
                return this.Response("socket is not powered");
            long address = this.Address(command, (long)startOffset * sliceSize);
            for (long i = 0; i < (long)numSlices * sliceSize; i++)
                buffer[i] = this.Memory[(address + i) % this.Memory.Length];
            return this.Response(null);
            }

        /// <summary>
        /// the address the command reaches: the byte offset cut to the command's address bytes,
        /// bit 3 of the opcode as the next address bit, within the part
        /// </summary>
        private long Address(SQspiCommandParameters command, long offset) {
            long reach = 1L << (int)(8 * command.AddressBytes);
            return (offset % reach + ((command.Instruction >> 3) & 1) * reach) % this.Memory.Length;
            }

        private spiApiResponse Response(string error) {
            return new spiApiResponse { Fail = error != null, ResponseString = error ?? "OK", ResponseValue = this._status };
            }
        }
    }
