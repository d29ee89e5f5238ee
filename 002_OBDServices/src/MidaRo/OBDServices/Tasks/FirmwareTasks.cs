using System;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Infrastructure;
using MidaRo.OBDServices.Managers;
using MidaRo.OBDServices.Services;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.OBDServices.Tasks
{
    /// <summary>
    /// Reads ROM regions: extended session, unlock, the regions block by block, default session,
    /// reset. Each region is checked for its length and, when the definition gives one, its hash
    /// (FormatException).
    /// </summary>
    internal sealed class RomRegionReader : IRomRegionReader
    {
        public ROMRegionList ReadRomRegions(IVehicleInterface vehicleInterface, ReadFirmwareDefinition definition, IReadFirmwareListener listener)
        {
            var session = new DiagnosticSession(vehicleInterface);
            listener.ReportReadStatus(ReadFirmwareStatus.EnablePrivilegedSession);
            session.StartSession(DiagnosticSession.ExtendedSession);
            listener.ReportReadStatus(ReadFirmwareStatus.UnlockECU);
            session.Unlock(definition.SecurityLevel, definition.SecurityKey);

            listener.ReportReadStatus(ReadFirmwareStatus.DownloadData);
            int total = definition.Regions.Sum(r => Blocks(r.Size, definition.BlockSize));
            int current = 0;
            var result = new ROMRegionList(new XElement("Regions"));
            foreach (ROMRegion region in definition.Regions)
            {
                var data = new byte[region.Size];
                for (uint offset = 0; offset < region.Size; offset += (uint)definition.BlockSize)
                {
                    if (!listener.CanContinueRead(current, total))
                        throw new OperationCanceledException();
                    int size = (int)Math.Min(region.Size - offset, (uint)definition.BlockSize);
                    Array.Copy(session.ReadMemory(region.Offset + offset, size), 0, data, offset, size);
                    current++;
                }
                result.Add(new ROMRegion(region.Offset, region.Size, data, region.DataFormatIdentifier, region.Hash));
            }

            listener.ReportReadStatus(ReadFirmwareStatus.ReturnToDefaultSession);
            session.StartSession(DiagnosticSession.DefaultSession);
            listener.ReportReadStatus(ReadFirmwareStatus.ResetECU);
            session.ResetECU();
            return result;
        }

        internal static int Blocks(uint size, int blockSize)
        {
            return (int)((size + blockSize - 1) / blockSize);
        }
    }

    /// <summary>
    /// Writes firmware: programming session, unlock, erase of every region, then each region
    /// downloaded (RequestDownload, TransferData blocks, RequestTransferExit), default session, reset.
    /// Once the erase has begun, a failure leaves the ECU without whole firmware.
    /// </summary>
    internal sealed class FirmwareWriter : IFirmwareWriter
    {
        public void WriteFirmware(IVehicleInterface vehicleInterface, WriteFirmwareDefinition definition, IWriteFirmwareListener listener)
        {
            if (definition.Regions.Any(r => r.Data == null || r.Data.Length != r.Size))
                throw new FormatException("Every region to write needs data of its size.");

            var session = new DiagnosticSession(vehicleInterface);
            listener.ReportWriteStatus(WriteFirmwareStatus.EnablePrivilegedSession);
            session.StartSession(DiagnosticSession.ProgrammingSession);
            listener.ReportWriteStatus(WriteFirmwareStatus.UnlockECU);
            session.Unlock(definition.SecurityLevel, definition.SecurityKey);

            listener.ReportWriteStatus(WriteFirmwareStatus.EraseFirmware);
            foreach (ROMRegion region in definition.Regions)
                session.EraseMemory(region);

            listener.ReportWriteStatus(WriteFirmwareStatus.UploadData);
            int total = definition.Regions.Sum(r => RomRegionReader.Blocks(r.Size, definition.BlockSize));
            int current = 0;
            foreach (ROMRegion region in definition.Regions)
                Download(session, region, definition.BlockSize, () => listener.ReportWriteProgress(++current, total));

            listener.ReportWriteStatus(WriteFirmwareStatus.ReturnToDefaultSession);
            session.StartSession(DiagnosticSession.DefaultSession);
            listener.ReportWriteStatus(WriteFirmwareStatus.ResetECU);
            session.ResetECU();
        }

        /// <summary>
        /// Blocks are at most blockSize bytes and no longer than the ECU allows (its limit counts the
        /// service and the block counter); the counter starts at 1 and wraps after FF to 00.
        /// </summary>
        private static void Download(DiagnosticSession session, ROMRegion region, int blockSize, Action blockWritten)
        {
            int block = Math.Min(blockSize, session.RequestDownload(region) - 2);
            if (block <= 0)
                throw new OBDServiceException("The ECU allows no data per block.", 0x34);
            byte counter = 1;
            for (int offset = 0; offset < region.Data.Length; offset += block)
            {
                session.TransferData(counter++, region.Data.SubArray(offset, Math.Min(block, region.Data.Length - offset)));
                blockWritten();
            }
            session.RequestTransferExit();
        }
    }

    /// <summary>
    /// Tells MidaRo firmware from stock: unlocks reading with the read key and compares the bytes
    /// at the identifier offset with the expected identifier.
    /// </summary>
    internal sealed class FirmwareOriginDetector : IFirmwareOriginDetector
    {
        public FirmwareOrigin DetectOrigin(IVehicleInterface vehicleInterface, GetOriginDefinition definition)
        {
            var session = new DiagnosticSession(vehicleInterface);
            session.StartSession(DiagnosticSession.ExtendedSession);
            session.Unlock(SecurityLevel.Level1, definition.ReadSecurityKey);
            byte[] identifier = session.ReadMemory(definition.VTIdentifierOffset, definition.VTExpectedIdentifier.Length);
            session.StartSession(DiagnosticSession.DefaultSession);
            return identifier.ContentEquals(definition.VTExpectedIdentifier) ? FirmwareOrigin.MidaRor : FirmwareOrigin.Stock;
        }
    }
}
