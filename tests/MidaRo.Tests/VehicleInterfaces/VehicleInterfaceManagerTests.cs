/*
 * Tests VehicleInterfaceManager against adapter lists supplied through two environment variables.
 * The constructor fills FTD2XX_DEVICES and INTHEHAND_BLUETOOTH_DEVICES and Dispose clears them, so
 * every fact starts from the same four FTDI entries and two Bluetooth entries. The facts check
 * which descriptions enumeration yields, that a chosen description survives an XML save and load,
 * and that an interface for an absent serial number fails only at Initialize. The "Device
 * environment" collection keeps these facts from running in parallel with other classes that set
 * the same process-wide variables.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Infrastructure;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;
using Xunit;

namespace MidaRo.Tests.VehicleInterfaces
{
    [Collection("Device environment")]
    public sealed class VehicleInterfaceManagerTests : IDisposable
    {
        public VehicleInterfaceManagerTests()
        {
            // Entries are separated by semicolons, and each has serial, name and path split by
            // bars. The assertions below read them back that way: SX0001 must come out as an
            // OBDLinkSXInterfaceDescription with that serial number, and the FT232R entry must be
            // left out.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES",
                "SX0001|OBDLink SX|/dev/null;LX0002|OBDLink LX Bluetooth|/dev/null;VL0003|vLinker OBD|/dev/null;FT0004|FT232R USB UART|/dev/null");
            Environment.SetEnvironmentVariable("INTHEHAND_BLUETOOTH_DEVICES", "0011223344AA|OBDII;001122334455|Phone");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
            Environment.SetEnvironmentVariable("INTHEHAND_BLUETOOTH_DEVICES", null);
        }

        [Fact]
        public void ListsTheAdaptersEachEnumeratorFinds()
        {
            var all = VehicleInterfaceManager.GetAllInterfaces().ToList();

            Assert.Contains(all, d => d is OBDLinkSXInterfaceDescription && d.Name == "OBDLink SX" && ((OBDLinkSXInterfaceDescription)d).SerialNumber == "SX0001");
            Assert.Contains(all, d => d is OBDLinkUSBInterfaceDescription && d.Name == "OBDLink LX Bluetooth");
            Assert.Contains(all, d => d is VLinkerUSBInterfaceDescription && d.Vendor == "Vgate");
            // The plain FTDI UART entry must match none of the adapter types, so it is not listed
            // at all.
            Assert.DoesNotContain(all, d => d.Name == "FT232R USB UART");
            // Bluetooth names are expected in the order the variable gives them, and both entries
            // are included, not only the one named OBDII.
            Assert.Equal(new[] { "OBDII", "Phone" }, all.Where(d => d.InterfaceType == VehicleInterfaceType.Bluetooth).Select(d => d.Name));

            // No Bluetooth radio: the Bluetooth enumerator lists nothing and the rest still list.
            Environment.SetEnvironmentVariable("INTHEHAND_BLUETOOTH_DEVICES", null);
            all = VehicleInterfaceManager.GetAllInterfaces().ToList();
            Assert.DoesNotContain(all, d => d.InterfaceType == VehicleInterfaceType.Bluetooth);
            Assert.Contains(all, d => d.Name == "OBDLink SX");
        }

        [Fact]
        public void ChosenDescriptionIsSavedAndReadBackEqual()
        {
            var all = VehicleInterfaceManager.GetAllInterfaces().ToList();
            // loaders[i] must be the XML constructor for the type of chosen[i], because the loop
            // pairs the two arrays by index.
            Func<XElement, IVehicleInterfaceDescription>[] loaders =
            {
                e => new OBDLinkSXInterfaceDescription(e),
                e => new OBDLinkUSBInterfaceDescription(e),
                e => new VLinkerUSBInterfaceDescription(e),
                e => new BluetoothELM327InterfaceDescription(e),
            };
            var chosen = new IVehicleInterfaceDescription[]
            {
                all.First(d => d is OBDLinkSXInterfaceDescription),
                all.First(d => d is OBDLinkUSBInterfaceDescription),
                all.First(d => d is VLinkerUSBInterfaceDescription),
                all.First(d => d.Name == "Phone"),
            };

            for (int i = 0; i < chosen.Length; i++)
            {
                var element = new XElement("HardwareInterface");
                ((IXmlPersistable)chosen[i]).SaveToXml(element);
                // The element goes through ToString and Parse, so the loader sees only what the
                // serialized XML holds and not the live element.
                var loaded = loaders[i](XElement.Parse(element.ToString()));

                Assert.Equal(chosen[i], loaded);
                // Equal descriptions must also hash equally, or lookups in sets and dictionaries
                // would miss a loaded description.
                Assert.Equal(chosen[i].GetHashCode(), loaded.GetHashCode());
                Assert.Equal(chosen[i].Name, loaded.Name);
                // The loaded description must equal one from a fresh enumeration, which is how a
                // saved choice is matched to a connected adapter.
                Assert.Contains(all, d => d.Equals(loaded));
            }
        }

        [Fact]
        public void AdapterNotPluggedInIsNotConnected()
        {
            // GONE01 and GONE02 match no serial number in FTD2XX_DEVICES.
            foreach (var gone in new IVehicleInterfaceDescription[] { new OBDLinkSXInterfaceDescription("OBDLink SX", "GONE01"), new VLinkerUSBInterfaceDescription("vLinker OBD", "GONE02") })
            {
                using (var vehicleInterface = VehicleInterfaceManager.CreateVehicleInterface(gone))
                {
                    // CreateVehicleInterface itself does not fail for a missing adapter; the
                    // failure shows only at Initialize, here with 0x7E0 and 0x7E8 as its
                    // arguments.
                    var e = Assert.Throws<VehicleInterfaceException>(() => vehicleInterface.Initialize(0x7E0, 0x7E8));
                    Assert.Equal(VehicleInterfaceExceptionType.InterfaceNotConnected, e.ExceptionType);
                }
            }
        }
    }
}
