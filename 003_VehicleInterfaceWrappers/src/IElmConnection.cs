using System.Collections.Generic;
using MidaRo.VehicleInterfaceWrappers;

/// <summary>
/// The command set of a detected ELM327-family adapter, as VehicleInterface drives it.
/// </summary>
internal interface IElmConnection
{
    void Reset();

    void SetEchoEnabled(bool enabled);

    void SetLineFeedsEnabled(bool enabled);

    void Initialize(uint requestId, uint responseId);

    IEnumerable<VehicleResponse> PerformRequest(byte[] requestBytes, int id, int? expectedBytes = null, bool busyResponses = false);

    bool SupportsBusyResponsesBlocking();

    bool CanSendMultiFrameMessages();

    bool SupportsLongMessages();
}
