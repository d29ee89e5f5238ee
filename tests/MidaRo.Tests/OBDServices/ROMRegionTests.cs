/*
 * Tests how ROM regions are read from XML, laid out into a filled binary image, measured, compared
 * for containment and filled from a calibration file. In the XML, offsets and sizes are hex
 * strings and data is Base64 text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using MidaRo.OBDServices;
using Xunit;

namespace MidaRo.Tests.OBDServices
{
    public class ROMRegionTests
    {
        private static readonly byte[] Body = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Builds one Region element; the optional SHA-1 hash is written as hex digits without
        /// dashes.
        /// </summary>
        private static XElement Region(uint offset, byte[] data, byte[] hash = null)
        {
            var element = new XElement("Region", new XAttribute("offset", offset.ToString("X")), new XAttribute("size", data.Length.ToString("X")), Convert.ToBase64String(data));
            if (hash != null)
                element.SetAttributeValue("hash", BitConverter.ToString(hash).Replace("-", ""));
            return element;
        }

        [Fact]
        public void RegionListFromXmlMakesTheBinaryImage()
        {
            var hash = new SHA1Managed().ComputeHash(Body);
            var list = new ROMRegionList(new XElement("Regions",
                Region(0x1010, Body, hash), new XElement("Other"), Region(0x1000, new byte[] { 0xAA, 0xBB })));

            // The "Other" element is skipped and the regions keep their XML order, so the 0x1010
            // region comes first.
            Assert.Equal(2, list.Count);
            Assert.Equal(hash, list[0].Hash);
            // The image spans 0x1000 to 0x1030: the two bytes, 14 fill bytes up to 0x1010, the
            // 16-byte body, then 16 more fill bytes.
            var image = list.ToBinaryImage(0x1000, 0x30, 0xFF);
            Assert.Equal(new byte[] { 0xAA, 0xBB }.Concat(Enumerable.Repeat((byte)0xFF, 14)).Concat(Body).Concat(Enumerable.Repeat((byte)0xFF, 16)), image);
            // 0x20 matches the end of the body at 0x1020 less the lowest offset 0x1000; with 0x100
            // as the step, it comes out as 0x100.
            Assert.Equal(0x20u, list.MinROMSizeRequired);
            Assert.Equal(0x100u, list.GetRoundedMinROMSizeRequired(0x100));
            // 0x101F is the body's last byte; 0x1002 lies in the gap after the two-byte region.
            Assert.True(list.ContainsAddress(0x101F));
            Assert.False(list.ContainsAddress(0x1002));

            // Written back and read again, the regions keep offset, size and data but not the hash.
            var again = new ROMRegionList(list.ToXElement("Regions"));
            Assert.Equal(list.Select(r => r.Offset), again.Select(r => r.Offset));
            Assert.Equal(Body, again[0].Data);
            Assert.Null(again[0].Hash);
        }

        [Fact]
        public void ACloneKeepsTheFormatAndARegionContainsOnlyRegionsWithinIt()
        {
            var hash = new SHA1Managed().ComputeHash(Body);
            var region = new ROMRegion(0x10, 16, Body, 0x02, hash);
            Assert.Equal(0x02, ((ROMRegion)region.Clone()).DataFormatIdentifier);
            // The region spans 0x10 to 0x20: 8 bytes from 0x18 end exactly at its end, while 9
            // bytes run one past it.
            Assert.True(region.ContainsRegion(new ROMRegion(0x18, 8)));
            Assert.False(region.ContainsRegion(new ROMRegion(0x18, 9)));
        }

        [Fact]
        public void RegionListReadsItsDataFromACalibrationFile()
        {
            var file = new byte[0x40];
            Body.CopyTo(file, 0x20);
            // Offset 0x20 and size 0x10, matching where the body was copied into the file.
            var list = new ROMRegionList(new XElement("Regions", new XElement("Region", new XAttribute("offset", "20"), new XAttribute("size", "10"))));

            list.UpdateData(new MemoryStream(file));

            Assert.Equal(Body, list[0].Data);
        }
    }
}
