/*
 * Collects the full version history by requesting it in pages of up to 24 entries and joining the
 * results in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenraTo.Commands;
using ZenraTo.Responses;

namespace ZenraTo.Operations
{
    public class GetVersionHistory : Operation
    {
        const int _chunkSize = 24;

        public VersionHistoryEntry[] VersionHistory { get; private set; }

        private List<VersionHistoryEntry> _versionHistoryList = new List<VersionHistoryEntry>();

        public GetVersionHistory(PacketStream stream)
            : base(stream)
        {            
        }

        protected override void RunOperation()
        {
            VersionHistoryEntry[] output = new VersionHistoryEntry[0];
            
            do
            {
                // The start index is the number of entries already gathered in the list field,
                // cast to short.
                var command = new GetVersionHistoryCommand((short)_versionHistoryList.Count, _chunkSize);
                var response = (GetVersionHistoryResponse)commandTransceiver.SendCommandAndReceiveResponse(command);

                if (response.IsNack || response.IsInvalid)
                {
                    throw new OperationErrorException("Get version history failed");
                }

                output = response.GetVersionHistory();
                // A full page means more may follow. 50 entries take pages of 24, 24 and 2, while
                // exactly 48 entries need a third, empty request to end the loop.
                _versionHistoryList.AddRange(output);
            }
            while (output.Length == _chunkSize);

            VersionHistory = _versionHistoryList.ToArray();
        }
    }
}
