/*
 * Exposes an adapter as a vehicle interface. Initialize opens the transport and detects the
 * connection under Retry.Do, then resets it, turns echo and line feeds off and passes the ids on.
 * PerformRequest queues every response the connection returns and hands back the first, and
 * ReadData gives out the rest in order. The queue is the only state shared between these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MidaRo.Infrastructure.Patterns;
using MidaRo.VehicleInterfaceWrappers;

internal sealed class VehicleInterface : IDisposable, IVehicleInterface
{
    private IElmConnection m_connection;
    private Transport m_transport;
    private IVehicleInterfaceDescription m_description;
    private Queue<VehicleResponse> m_responseQueue = new Queue<VehicleResponse>();

    public VehicleInterface(Transport transport, IVehicleInterfaceDescription description)
    {
        m_transport = transport ?? throw new ArgumentNullException(nameof(transport));
        Description = description;
    }

    public void Connect()
    {
        Stream stream;
        try
        {
            stream = m_transport.GetStream();
        }
        catch (IOException exception)
        {
            // A failure to get the stream is reported as InterfaceNotConnected.
            throw new VehicleInterfaceException(VehicleInterfaceExceptionType.InterfaceNotConnected, exception);
        }
        // The stream must come from an open transport, so OpenTransport has to run first;
        // OpenAndConnect keeps that order.
        m_connection = ElmInterfaceDetector.DetectInterface(stream);
    }

    public void OpenTransport()
    {
        m_transport.Open();
    }

    public void Dispose()
    {
        m_transport.Dispose();
    }

    public void Initialize(uint requestId, uint responseId)
    {
        // Opening and connecting run as one unit and are repeated with no delay when
        // ElmTransientFilter judges the failure transient.
        Retry.Do(OpenAndConnect, new ElmTransientFilter(), 2, 0);
        m_connection.Reset();
        m_connection.SetEchoEnabled(false);
        m_connection.SetLineFeedsEnabled(false);
        m_connection.Initialize(requestId, responseId);
        // Cleared so that responses left from before initialization are not returned later.
        m_responseQueue.Clear();
    }

    private void OpenAndConnect()
    {
        OpenTransport();
        Connect();
    }

    public VehicleResponse PerformRequest(byte[] requestBytes, int id, int timeout, int? expectedBytes = null, bool busyResponses = false)
    {
        foreach (var response in m_connection.PerformRequest(requestBytes, id, expectedBytes, busyResponses))
        {
            // All responses are queued before the first is returned; extra ones wait for ReadData.
            m_responseQueue.Enqueue(response);
        }
        return ReadData(timeout);
    }

    public VehicleResponse ReadData(int timeoutPerResponse)
    {
        // Only queued responses are returned; an empty queue throws ReadTimeout at once without
        // reading the stream.
        if (m_responseQueue.Count > 0)
        {
            return m_responseQueue.Dequeue();
        }
        throw new VehicleInterfaceException(VehicleInterfaceExceptionType.ReadTimeout);
    }

    public float GetBatteryVoltage()
    {
        throw new NotSupportedException();
    }

    public VehicleInterfaceCapabilities GetCapabilities()
    {
        var caps = VehicleInterfaceCapabilities.None;

        if (m_connection.SupportsBusyResponsesBlocking())
            caps |= VehicleInterfaceCapabilities.CanHandleBusyResponses;

        if (m_connection.CanSendMultiFrameMessages())
            caps |= VehicleInterfaceCapabilities.CanSendMultiFrameMessages;

        if (m_connection.SupportsLongMessages())
            caps |= VehicleInterfaceCapabilities.CanSendMessagesLongerThan2K;

        // Reliability comes from the transport, and the other flags come from the detected
        // connection.
        if (m_transport.IsReliable())
            caps |= VehicleInterfaceCapabilities.ReliableConnection;

        return caps;
    }

    public IVehicleInterfaceDescription Description
    {
        get
        {
            return m_description;
        }
        private set
        {
            m_description = value;
        }
    }
}
