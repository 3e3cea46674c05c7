/*
 * Runs whole jobs through JobRunner.Run with command words, as a user would start them, and checks
 * the exit code, the printed output and the files left behind. Each test writes seeded random
 * image or part files into its own temporary folder. A --socket file stands for the part and holds
 * its memory after the job. Failing jobs are expected to exit with 1, print their error and leave
 * the part all 0xFF. The last test calls ConstructOperationQueue directly to check the error codes
 * for flows that have no region to work on.
 */
using System;
using System.IO;
using System.Linq;
using AlgoFoundation;
using AlgoMtc25;
using DataIO.Viper.DriverInterface.Driver;
using Host;
using ViperExceptions;
using Xunit;

namespace AlgoMtc25.Tests {
    /// <summary>
    /// the jobs as a user starts them: the host's runner, the drivers and the socket stand-in
    /// </summary>
    public class JobTests : IDisposable {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it with its contents.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("algo25").FullName;

        public void Dispose() {
            Directory.Delete(this._dir, true);
            }

        private string PathOf(string name) {
            return Path.Combine(this._dir, name);
            }

        private byte[] Write(string name, int length, int seed) {
            var data = new byte[length];
            // A fixed seed gives the same bytes on every run, so a failure can be repeated.
            new Random(seed).NextBytes(data);
            File.WriteAllBytes(this.PathOf(name), data);
            return data;
            }

        private byte[] Read(string name) {
            return File.ReadAllBytes(this.PathOf(name));
            }

        /// <summary>
        /// runs the start with the command's words; a word after @ is a file in the test's folder
        /// </summary>
        private string Run(int expectedExitCode, string command) {
            var output = new StringWriter();
            // The command is split on single spaces, so no word can hold a space; for example
            // "@part.bin" becomes the full path of part.bin in the test's folder.
            string[] args = command.Split(' ').Select(word => word.StartsWith("@") ? this.PathOf(word.Substring(1)) : word).ToArray();
            Assert.Equal(expectedExitCode, JobRunner.Run(args, output));
            return output.ToString();
            }

        private static byte[] Padded(byte[] data, int size) {
            // Fills the rest with 0xFF up to size; a 1000-byte image padded to 65536 gets 64536
            // bytes of 0xFF. size must be at least data.Length, or Repeat throws.
            return data.Concat(Enumerable.Repeat((byte)0xFF, size - data.Length)).ToArray();
            }

        [Fact]
        public void ProgramAndVerify25AA512() {
            byte[] image = this.Write("img.bin", 1000, 1);
            string output = this.Run(0, "Algo25XX512 DifferentialFlow --image @img.bin --socket @part.bin --id 29 --status 8C");
            Assert.Contains("RunOnce: Clear Status Register", output);
            // part.bin does not exist before this job, yet afterwards it holds the whole 64 KiB
            // memory: the image followed by blank bytes.
            Assert.Equal(Padded(image, 65536), this.Read("part.bin"));
            }

        [Fact]
        public void Read25AA512() {
            // The part starts with random content, so the comparison shows that the read copied
            // every byte rather than an erased pattern.
            byte[] part = this.Write("part.bin", 65536, 2);
            this.Run(0, "Algo25XX512 ReadOperation --read @out.bin --socket @part.bin --id 29");
            Assert.Equal(part, this.Read("out.bin"));
            }

        [Fact]
        public void ProgramAndReadBothHalvesOfAT25040B() {
            byte[] image = this.Write("img.bin", 512, 3);
            // The 512-byte image fills the part exactly, so no padding is expected.
            string output = this.Run(0, "Algo25XX040 Normal --image @img.bin --socket @p.bin");
            Assert.Contains("RunOnce: Status Register", output);
            Assert.Equal(image, this.Read("p.bin"));

            // Program and Verify are turned off, so this second job only reads; its output has to
            // show the upper half being read at 0x100.
            output = this.Run(0, "Algo25XX040 MemoryRegionHandling --disable Program,Verify --read @out.bin --socket @p.bin");
            Assert.Contains("Read 0x100, 0x100 bytes", output);
            Assert.Equal(image, this.Read("out.bin"));
            }

        [Fact]
        public void ProgramVerifyAndReadAT25160B() {
            byte[] image = this.Write("img.bin", 2048, 4);
            this.Run(0, "Algo25 DifferentialFlow --image @img.bin --socket @part.bin");
            this.Run(0, "Algo25 ReadOperation --read @out.bin --socket @part.bin");
            Assert.Equal(image, this.Read("out.bin"));

            // The AlwaysErase process on a new socket file must still leave exactly the image.
            this.Run(0, "Algo25 DifferentialFlow --process AlwaysErase --image @img.bin --socket @erased.bin");
            Assert.Equal(image, this.Read("erased.bin"));
            }

        [Fact]
        public void EraseAndBlankCheck25AA512() {
            this.Write("part.bin", 65536, 5);
            // With no image given, erasing the random part must leave every byte at 0xFF.
            this.Run(0, "Algo25XX512 DifferentialFlow --bce Erase --process AlwaysErase --socket @part.bin --id 29");
            Assert.All(this.Read("part.bin"), b => Assert.Equal(0xFF, b));

            byte[] image = this.Write("img.bin", 300, 6);
            string output = this.Run(0, "Algo25XX512 DifferentialFlow --bce BlankCheckEraseAndProgram --image @img.bin --socket @part.bin --id 29");
            Assert.Contains("BlankCheckRegion: Flash", output);
            Assert.Equal(Padded(image, 65536), this.Read("part.bin"));
            }

        /// <summary>
        /// The cases are an id of 2A where the first job expects 29, a status of 0C, and a verify
        /// with programming turned off, whose first mismatch is reported at address 0.
        /// </summary>
        [Theory]
        [InlineData("Algo25XX512 DifferentialFlow --image @img.bin --id 2A", "FAILED DeviceIdError")]
        [InlineData("Algo25 ReadOperation --status 0C", "FAILED MeasurementError: Status Register Error")]
        [InlineData("Algo25XX512 DifferentialFlow --disable Program --image @img.bin --id 29", "FAILED MeasurementError: Flash Verify: 0 - mismatch at 0x0")]
        public void FailedJobReportsItsErrorAndLeavesTheBlankPart(string command, string failure) {
            this.Write("img.bin", 100, 7);
            string output = this.Run(1, command + " --socket @part.bin");
            Assert.Contains(failure, output);
            // None of these jobs writes the part, so the socket file is expected to stay blank.
            Assert.All(this.Read("part.bin"), b => Assert.Equal(0xFF, b));
            }

        [Fact]
        public void ReadFlowWithoutRegionThrows() {
            IDriverOperationQueue[] drivers = { new Algo25(), new Algo25XX512(), new Algo25XX040() };
            // The array is typed as IDriverOperationQueue, so each driver is cast to BaseAlgo to
            // call Init.
            foreach (var driver in drivers)
                ((AlgoEvroliaBase.BaseAlgo)driver).Init();
            // An empty region list and a null one both give NoRegionsEnabled, while
            // MemoryRegionHandling on Algo25XX040 with no regions gives ViperDriverSoftwareError.
            Assert.Equal(ErrorCodes.NoRegionsEnabled, Assert.Throws<ViperException>(() => drivers[0].ConstructOperationQueue(ExecutionFlowType.ReadOperation, new int[0])).ErrorCode);
            Assert.Equal(ErrorCodes.NoRegionsEnabled, Assert.Throws<ViperException>(() => drivers[1].ConstructOperationQueue(ExecutionFlowType.ReadOperation, null)).ErrorCode);
            Assert.Equal(ErrorCodes.ViperDriverSoftwareError, Assert.Throws<ViperException>(() => drivers[2].ConstructOperationQueue(ExecutionFlowType.MemoryRegionHandling, new int[0])).ErrorCode);
            }
        }
    }
