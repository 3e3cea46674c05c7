/*
 * Checks that each of the three drivers, once initialised, describes its part the same way: its
 * part names match its comma-separated name string, it has one adapter id, its foot notes mention
 * BP[1:0], its device info is the same JSON string and it validates with no errors. It also checks
 * that their driver ids differ, and that changing any one argument of the id calculation changes
 * the id.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AlgoEvroliaBase;
using AlgoMtc25;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace AlgoMtc25.Tests {
    public class DescriptionTests {
        /// <summary>
        /// Subclasses Algo25 only so the test can call CalculateDriverId through this.
        /// </summary>
        private class DriverIdProbe : Algo25 {
            public ulong Id(uint deviceId, ushort version, byte algoTypeVersion, byte algoFlavor) {
                return this.CalculateDriverId(deviceId, version, algoTypeVersion, algoFlavor);
                }
            }

        [Fact]
        public void EachDriverDescribesItsPart() {
            BaseAlgo[] drivers = { new Algo25(), new Algo25XX512(), new Algo25XX040() };
            foreach (BaseAlgo driver in drivers) {
                driver.Init();
                var errors = new Collection<DriverValidationError>();
                Assert.Equal(driver.PartNamesString.Split(','), driver.PartNames);
                Assert.Equal(new[] { "130102" }, driver.AdapterIds);
                Assert.Contains("BP[1:0]", driver.FootNotes);
                // Every driver except Algo25XX040 is expected to name Write Protect Enable in its
                // foot notes.
                Assert.Equal(!(driver is Algo25XX040), driver.FootNotes.Contains("Write Protect Enable"));
                Assert.Equal("{\"BlockRetry\":1,\"DeviceData\":{},\"MemoryParam\":{}}", driver.CollectDeviceInfo());
                Assert.True(driver.Validate(ref errors));
                Assert.Empty(errors);
                }
            Assert.Equal(3, drivers.Select(driver => driver.DriverId).Distinct().Count());

            var probe = new DriverIdProbe();
            // Each call changes one argument from the base (1, 0, 0, 0), so five distinct ids show
            // that all four arguments affect the id.
            ulong[] ids = { probe.Id(1, 0, 0, 0), probe.Id(2, 0, 0, 0), probe.Id(1, 1, 0, 0), probe.Id(1, 0, 1, 0), probe.Id(1, 0, 0, 1) };
            Assert.Equal(ids.Length, ids.Distinct().Count());
            }
        }
    }
