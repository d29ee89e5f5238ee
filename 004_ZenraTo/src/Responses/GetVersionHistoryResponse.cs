/*
 * Splits a version-history reply into 4-byte entries, each read as an unsigned 32-bit value and
 * wrapped in a VersionHistoryEntry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenraTo.Commands;
using Cyreza.CyrezaLib.ReadWriteExtensions;

namespace ZenraTo.Responses
{
    internal class GetVersionHistoryResponse : DeviceResponse
    {
        public GetVersionHistoryResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_VERSION_HISTORY)
            {
                throw new ArgumentException("Not a response to get version history.");
            }

            // must be multi (4-byte) history
            if (IsAck && _data.Length % 4 != 0)
            {
                _isValid = false;
            }
        }

        public VersionHistoryEntry[] GetVersionHistory()
        {
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }

            // An empty ACK yields an empty array, which ends the paging loop in GetVersionHistory
            // because it is shorter than a full page.
            if (_data.Length == 0)
            {
                return new VersionHistoryEntry[0];
            }

            // For example, 12 data bytes give 3 entries; the constructor has already rejected
            // lengths that are not a multiple of 4.
            int numEntries = _data.Length / 4;
            List<VersionHistoryEntry> history = new List<VersionHistoryEntry>(numEntries);

            using (BinaryReader reader = new BinaryReader(new MemoryStream(_data)))
            {
                for (int i = 0; i < numEntries; ++i)
                {
                    // BinaryReader reads little-endian, so bytes 01 00 00 00 become 1.
                    history.Add(new VersionHistoryEntry(reader.ReadUInt32()));
                }
            }

            return history.ToArray();
        }
    }
}
