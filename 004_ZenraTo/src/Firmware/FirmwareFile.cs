using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyreza.CyrezaLib;
using Cyreza.CyrezaLib.ReadWriteExtensions;

namespace ZenraTo.Firmware
{
    /// <summary>
    /// A firmware package: the device IDs it is made for and its firmware set. Layout, all
    /// numbers big-endian:
    ///   "ZTFW", format version [major][minor],
    ///   [n] then n device IDs (u16),
    ///   [m] then m image entries of 16 bytes:
    ///     [kind: 0 normal, 1 verification][flags: bit 0 ignore errors]
    ///     [min bootloader major][minor][max bootloader major][minor]
    ///     [next index (signed)][error index (signed)][offset u32][length u32],
    ///   then the image bytes, sent to the device as they are (the device decrypts them).
    /// Offsets count from the start of the file.
    /// </summary>
    public class FirmwareFile : IDisposable
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("ZTFW");

        public static Version16 MinSupportedVersion { get { return new Version16(1, 0); } }
        public static Version16 MaxSupportedVersion { get { return new Version16(1, 0); } }

        private readonly string _fileName;
        private FileStream _file;

        public bool IsFirmwareFile { get; private set; }
        public Version16 Version { get; private set; }
        public IEnumerable<ushort> DeviceIDs { get; private set; }
        public FirmwareSet FirmwareSet { get; private set; }

        public bool IsValid
        {
            get { return IsFirmwareFile && Version >= MinSupportedVersion && Version <= MaxSupportedVersion && FirmwareSet != null; }
        }

        public FirmwareFile(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            _fileName = fileName;
            DeviceIDs = new ushort[0];
        }

        /// <summary>
        /// Opens the file and reads its header. The file stays open for the images' streams until
        /// Dispose.
        /// </summary>
        public void Open()
        {
            _file = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            var reader = new BinaryReader(_file);

            byte[] magic = reader.ReadBytes(Magic.Length);
            IsFirmwareFile = magic.Length == Magic.Length && Encoding.ASCII.GetString(magic) == "ZTFW";
            if (!IsFirmwareFile)
            {
                return;
            }
            Version = new Version16(reader.ReadByte(), reader.ReadByte());
            if (Version < MinSupportedVersion || Version > MaxSupportedVersion)
            {
                return;
            }

            var ids = new ushort[reader.ReadByte()];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = reader.ReadUInt16BigEndian();
            }
            DeviceIDs = ids;

            var list = new Firmware[reader.ReadByte()];
            for (int i = 0; i < list.Length; i++)
            {
                byte kind = reader.ReadByte();
                byte flags = reader.ReadByte();
                var minVersion = new Version16(reader.ReadByte(), reader.ReadByte());
                var maxVersion = new Version16(reader.ReadByte(), reader.ReadByte());
                int next = reader.ReadSByte();
                int error = reader.ReadSByte();
                long offset = reader.ReadUInt32BigEndian();
                long length = reader.ReadUInt32BigEndian();

                Firmware firmware;
                if (kind == 1)
                {
                    firmware = new VerificationFirmware { ErrorFirmwareIndex = error };
                }
                else
                {
                    firmware = new NormalFirmware { IgnoreErrors = (flags & 1) != 0 };
                }
                firmware.MinBootloaderVersion = minVersion;
                firmware.MaxBootloaderVersion = maxVersion;
                firmware.NextFirmwareIndex = next;
                firmware.FirmwareStream = new FirmwareStream(_file, offset, length);
                list[i] = firmware;
            }
            FirmwareSet = new FirmwareSet(list);
        }

        public void Dispose()
        {
            if (_file != null)
            {
                _file.Dispose();
                _file = null;
            }
        }
    }
}
