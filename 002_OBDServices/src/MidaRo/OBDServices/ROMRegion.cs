/*
 * Models regions of a ROM image. Each region is an offset and size with an optional format byte,
 * SHA-1 hash and data block, and it round-trips through XML "Region" elements that hold hex
 * attributes and base64 content. The list type builds regions from an element's Region children
 * and writes them back. It can also refill every region from a stream of a stored file, and it
 * lays the regions into one flat padded byte array. Data is only ever set through UpdateData,
 * which checks the length against Size and, when Hash is set, checks the SHA-1 of the bytes, so a
 * hash must be assigned before data arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Infrastructure;

namespace MidaRo.OBDServices
{
    /// <summary>
    /// Represents a region within the ROM image and associated metadata.
    /// </summary>
    public class ROMRegion : ICloneable
    {
        private uint _offset;
        private uint _size;
        private byte _dataFormatIdentifier;
        /// <summary>
        /// SHA-1 digest the data must match; null means no hash check is made.
        /// </summary>
        private byte[] _hash;
        /// <summary>
        /// Stays null until UpdateData runs; ToXElement then writes no content for the region.
        /// </summary>
        private byte[] _data;

        /// <summary>
        /// Offset and size are parsed as bare hex digits with no prefix, e.g. offset "0001A000"
        /// gives 106496; a missing offset or size attribute casts to null and uint.Parse throws.
        /// </summary>
        public ROMRegion(XElement regionElement)
        {
            {
                this.Offset = uint.Parse((string)(regionElement.Attribute(("offset"))), System.Globalization.NumberStyles.HexNumber);
                this.Size = uint.Parse((string)(regionElement.Attribute(("size"))), System.Globalization.NumberStyles.HexNumber);
                if (regionElement.Attribute(("fmt")) != null)
                    this.DataFormatIdentifier = byte.Parse((string)(regionElement.Attribute(("fmt"))), System.Globalization.NumberStyles.HexNumber);
                // The hash is read before the content below so that UpdateData can verify the
                // decoded bytes against it.
                if (regionElement.Attribute(("hash")) != null)
                    this.Hash = (((string)(regionElement.Attribute(("hash")))).
                        ToByteArrayHex());

                // Casting the element to string gives its text, the base64 written by ToXElement;
                // the line breaks inserted there are ignored by FromBase64String.
                String value = (String)(regionElement);
                if (!String.IsNullOrEmpty(value))
                {
                    this.UpdateData(Convert.FromBase64String(value));
                }

            }
            return;
        }

        /// <summary>
        /// Creates a region with no data and no hash; Data stays null until UpdateData is called.
        /// </summary>
        public ROMRegion(uint offset, uint size, byte dataFormatIdentifier = 0)
        {
            {
                this.Offset = offset;
                this.Size = size;
                this.DataFormatIdentifier = dataFormatIdentifier;
            }
            return;
        }

        public ROMRegion(uint offset, uint size, byte[] data, byte dataFormatIdentifier = 0, byte[] hash = null) :
            this(offset, size, dataFormatIdentifier)
        {
            // Hash is assigned before UpdateData because UpdateData checks the new bytes against
            // it.
            this.Hash = hash;
            this.UpdateData(data);
            return;
        }

        public uint Offset
        {
            get
            {
                return _offset;
            }
            private set
            {
                _offset = value;
            }
        }

        public uint Size
        {
            get
            {
                return _size;
            }
            private set
            {
                _size = value;
            }
        }

        public byte DataFormatIdentifier
        {
            get
            {
                return _dataFormatIdentifier;
            }
            private set
            {
                _dataFormatIdentifier = value;
            }
        }

        public byte[] Hash
        {
            get
            {
                return _hash;
            }
            private set
            {
                _hash = value;
            }
        }

        public byte[] Data
        {
            get
            {
                return _data;
            }
            private set
            {
                _data = value;
            }
        }

        /// <summary>
        /// Data must be exactly Size bytes, e.g. Size 0x4000 needs 16384 bytes, and when Hash is
        /// set the SHA-1 of the bytes must equal it; either mismatch throws FormatException.
        /// </summary>
        public void UpdateData(byte[] data)
        {
            {
                this.Data = data;

                if (this.Data.Length != this.Size)
                    throw new FormatException("Data argument is not the same length as region image specified by offset and size.");

                if (this.Hash != null && !(new
                    System.Security.Cryptography.SHA1Managed())
                    .ComputeHash(this.Data)
                    .ContentEquals(this.Hash))
                {
                    throw new FormatException("Hash for data don't match.");
                }

            }
            return;
        }

        /// <summary>
        /// Offset and size are written as eight uppercase hex digits, e.g. 106496 becomes
        /// "0001A000", the form the XML constructor parses back; Hash is not written, so a region
        /// rebuilt from this element has no hash check.
        /// </summary>
        public XElement ToXElement()
        {
            XElement retElement;
            {
                retElement = new XElement("Region",
                new object[] {
                    new
                        XAttribute("offset",
                        this.Offset.ToString("X8")),
                    new
                        XAttribute("size",
                        this.Size.ToString("X8"))
                 }
                );
                // fmt is written only when nonzero, and a missing fmt reads back as 0, so both
                // cases round-trip.
                if (this.DataFormatIdentifier != default(byte))
                    retElement.SetAttributeValue
                        ("fmt",
                        this.DataFormatIdentifier.ToString("X2"));
                // Base64 is broken into lines of 76 characters; with no Data the element has no
                // content, which the XML constructor reads as no data.
                if (this.Data != null)
                    retElement.Add(Convert.ToBase64String(this.Data,

                        Base64FormattingOptions.InsertLineBreaks));

            }
            return retElement;
        }

        /// <summary>
        /// The range is half-open: with Offset 0x1000 and Size 0x100, address 0x10FF is inside and
        /// 0x1100 is not.
        /// </summary>
        public bool ContainsAddress(uint address)
        {
            if (address >= this.Offset)
            {
                return address < this.Offset + this.Size;
            }

            return false;
        }

        /// <summary>
        /// Checks the other region's first byte and its last byte at Offset + Size - 1; a region at
        /// 0x1080 with size 0x80 ends at 0x10FF, so it lies inside 0x1000 with size 0x100.
        /// </summary>
        public bool ContainsRegion(ROMRegion region)
        {
            if (this.ContainsAddress(region.Offset))
            {
                return this.ContainsAddress(region.Offset + region.Size - 1);
            }

            return false;
        }

        /// <summary>
        /// Copies via ToXElement and the XML constructor, so the clone gets a freshly decoded Data
        /// array but no Hash.
        /// </summary>
        public object Clone()
        {
            return new ROMRegion(this.ToXElement());
        }
    }

    /// <summary>
    /// Represents an ordered list of ROM regions.
    /// </summary>
    public class ROMRegionList : List<ROMRegion>
    {
        /// <summary>
        /// Adds one region per direct child named Region, in document order; children with other
        /// names are skipped.
        /// </summary>
        public ROMRegionList(XElement xElement)
        {
            {
                this.AddRange(from region in xElement.Elements
                        ("Region")
                    select new ROMRegion(
                         region));
            }
            return;
        }

        /// <summary>
        /// Nests each region's element under a parent with the given name, the shape the XML
        /// constructor reads back.
        /// </summary>
        public XElement ToXElement(XName name)
        {
            return new XElement(name, (from region in this
                            select region.ToXElement()));
        }

        /// <summary>
        ///  Create a flat binary image.
        /// </summary>
        /// <param name="baseOffset">baseOffset which should be subtracted from all offsets within the ROMRegions to determine actual position within file</param>
        /// <param name="imageSize">Size of the resulting image in bytes</param>
        /// <param name="emptySpacePadding">Value to be used to fill in any gaps between ROM regions</param>
        public byte[] ToBinaryImage(uint baseOffset, uint imageSize, byte emptySpacePadding = 0xFF)
        {
            // Every byte is filled with padding first so that gaps between regions keep it. Each
            // region is then written at Offset - baseOffset, e.g. base 0x8000 with a region at
            // 0x8400 lands at index 0x400. Later regions overwrite earlier ones where they
            // overlap. Each region needs Data and must fit inside imageSize, because the stream
            // wraps the fixed array and cannot grow.
            byte[] image = new byte[imageSize];
            for (int i = 0; i < image.Length; i++)
                image[i] = emptySpacePadding;
            using (var stream = new MemoryStream(image))
            {
                foreach (ROMRegion romRegion in this)
                {
                    stream.Seek(romRegion.Offset - baseOffset, SeekOrigin.Begin);
                    stream.Write(romRegion.Data, 0, romRegion.Data.Length);
                }
            }
            return image;
        }

        /// <summary>
        /// Re-update all members of ROMRegion list by reading from stream of stored calibration file.
        /// </summary>
        public void UpdateData(Stream dataStream)
        {
            {
                foreach (ROMRegion region in this)
                {
                    // Region offsets are used as absolute stream positions here, with no base
                    // subtracted.
                    dataStream.Seek(region.Offset, SeekOrigin.Begin);
                    byte[] data =
                        new byte[region.Size];
                    dataStream.Read(data, 0, data.Length);
                    // A length or hash mismatch throws FormatException partway through, leaving
                    // the earlier regions already updated.
                    region.UpdateData(data);
                }
            }
            return;
        }

        /// <summary>
        /// The min ROM image size required to cover all ROMRegions.
        /// </summary>
        public uint MinROMSizeRequired
        {
            get
            {
                // Measures the span from the lowest offset to the highest end, gaps included; e.g.
                // regions 0x1000+0x100 and 0x3000+0x200 give 0x3200 - 0x1000 = 0x2200. On an empty
                // list, Max throws InvalidOperationException.
                return (from region in this
                        select region.Offset + region.Size).Max() -
                   (from region in this
                    select region.Offset).Min();
            }
        }

        /// <summary>
        /// Min rom size required, rounded up to nearest quantizeTo byte increment.
        /// </summary>
        /// <param name="quantizeTo">Byte increment to round up to</param>
        public uint GetRoundedMinROMSizeRequired(uint quantizeTo)
        {
            // Divides as a double and rounds up, e.g. 0x2200 = 8704 with quantizeTo 4096 gives
            // ceil(2.125) * 4096 = 12288.
            return (uint)(Math.Ceiling(MinROMSizeRequired / (double)quantizeTo)
                                                    * quantizeTo);
        }

        /// <summary>
        /// Determines if any ROMRegion in the list contains the specified address.
        /// </summary>
        public bool ContainsAddress(uint address)
        {
            // Returns false on an empty list.
            return this.Any(region => region.ContainsAddress(address));
        }
    }
}
