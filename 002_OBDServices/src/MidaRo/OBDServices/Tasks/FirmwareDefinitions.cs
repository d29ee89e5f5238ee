using MidaRo.OBDServices.Managers;

namespace MidaRo.OBDServices.Tasks
{
    /// <summary>
    /// What a firmware read (IRomRegionReader) reads: the regions (offset and size; a region with a
    /// hash must read back with it), the security level and its secret (hex) that unlock reading,
    /// and the bytes asked for per request.
    /// </summary>
    public class ReadFirmwareDefinition
    {
        public ReadFirmwareDefinition()
        {
            this.BlockSize = 0x400;
        }

        public ROMRegionList Regions { get; set; }

        public SecurityLevel SecurityLevel { get; set; }

        public string SecurityKey { get; set; }

        public int BlockSize { get; set; }
    }

    /// <summary>
    /// What a firmware write (IFirmwareWriter) writes: the regions with their data, the security
    /// level and its secret (hex) that unlock programming, and the most data bytes per TransferData
    /// request (the ECU may allow fewer).
    /// </summary>
    public class WriteFirmwareDefinition
    {
        public WriteFirmwareDefinition()
        {
            this.BlockSize = 0x400;
        }

        public ROMRegionList Regions { get; set; }

        public SecurityLevel SecurityLevel { get; set; }

        public string SecurityKey { get; set; }

        public int BlockSize { get; set; }
    }
}
