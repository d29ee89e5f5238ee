/*
 * Sets up and drives an adapter session over one stream. The constructor builds reusable setting
 * commands and a response reader. Initialize sends the response timeout and the request and
 * response ids, plus busy-reply blocking when the firmware allows it. PerformRequest hands the
 * payload to the reader and wraps each reply with the response id and the time since construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidaRo.VehicleInterfaceWrappers;

internal sealed class ElmConnection : ConnectionBase
{
    private Version m_deviceFirmwareVersion;
    private AtCommand m_setTimeout;
    private ProtocolCommand m_setBusyReceptionCounter;
    private ProtocolCommand m_setCanBufferSize;
    private ResponseReader m_responseReader;
    /// <summary>
    /// Reference point for the elapsed time stamped on every response.
    /// </summary>
    private DateTime m_startTime = DateTime.Now;

    public ElmConnection(Stream stream, Version deviceFirmwareVersion)
        : base(stream)
    {
        m_deviceFirmwareVersion = deviceFirmwareVersion;
        InitializeInternals();
    }

    public override bool SupportsBusyResponsesBlocking()
    {
        // Firmware 2.1 or later enables busy-reply blocking; 2.0 does not.
        return m_deviceFirmwareVersion >= new Version(2, 1);
    }

    public override bool CanSendMultiFrameMessages()
    {
        return false;
    }

    public override bool SupportsLongMessages()
    {
        return false;
    }

    private void InitializeInternals()
    {
        // Created once; each use sets its argument before Execute.
        m_setTimeout = new AtCommand(GetStream(), "CYREZA2120", false);
        m_setBusyReceptionCounter = new ProtocolCommand(GetStream(), "STPBLKSET 6B {0}", false);
        m_setCanBufferSize = new ProtocolCommand(GetStream(), "STCCBS {0:X}", false);
        m_responseReader = new ResponseReader(GetStream());
    }

    public override void Initialize(uint requestId, uint responseId)
    {
        SetResponseTimeout();
        SetRequestId(requestId);
        SetResponseId(responseId);
        if (SupportsBusyResponsesBlocking())
        {
            SetBusyResponseBlocking();
        }
    }

    /// <summary>
    /// Has the adapter absorb the car's busy replies (response pending) itself instead of handing
    /// them on, and sizes its CAN buffer to the largest reply the reader takes.
    /// </summary>
    private void SetBusyResponseBlocking()
    {
        m_setBusyReceptionCounter.SetArgument("1");
        m_setBusyReceptionCounter.Execute();
        // 4095 is passed as the hex text "FFF".
        m_setCanBufferSize.SetArgument(4095.ToString("X"));
        m_setCanBufferSize.Execute();
    }

    private void SetResponseTimeout()
    {
        m_setTimeout.SetTimeout(6);
        m_setTimeout.Execute();
    }

    public override IEnumerable<VehicleResponse> PerformRequest(byte[] requestBytes, int id, int? expectedBytes = null, bool busyResponses = false)
    {
        // Rejected before anything is written to the stream.
        if (busyResponses && !SupportsBusyResponsesBlocking())
        {
            throw new VehicleInterfaceException(VehicleInterfaceExceptionType.BusyResponsesNotSupported);
        }

        m_responseReader.SetPayload(requestBytes);
        m_responseReader.SetExpectedBytes(expectedBytes);
        m_responseReader.Execute();
        // Select is lazy, so each reply's timestamp is taken when the sequence is enumerated, not
        // when the reader finished.
        return m_responseReader.GetResponses().Select(CreateResponse);
    }

    private VehicleResponse CreateResponse(byte[] bytes)
    {
        return new VehicleResponse(GetResponseId(), bytes, DateTime.Now - m_startTime);
    }
}
