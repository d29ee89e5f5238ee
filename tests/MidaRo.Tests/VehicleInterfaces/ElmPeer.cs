using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MidaRo.Tests.VehicleInterfaces
{
    /// <summary>
    /// A scripted ELM327-like adapter: behind the Bluetooth stand-in it listens on 127.0.0.1; as a
    /// USB adapter it sits on one end of a socat pty pair (HostPort is the other end). It takes
    /// commands ending in '\r' and answers each with the lines Answer gives, then the '>' prompt.
    /// Hidden setup strings reach it as their ids (the StringTable stand-in); those it does not
    /// know get "OK".
    /// </summary>
    internal sealed class ElmPeer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private Process socat;
        private SerialPort device;
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        public readonly Dictionary<string, Queue<string>> Replies = new Dictionary<string, Queue<string>>();
        public string Version = "ELM327 v1.4.3";
        public int Connections;

        public ElmPeer()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The adapter on a pty pair; Mono's SerialPort opens a pty only with the preload library of
        /// stubs/ptypreload in LD_PRELOAD (.ci/run sets it).
        /// </summary>
        public ElmPeer(string directory)
        {
            Directory.CreateDirectory(directory);
            string hostPort, devicePort;
            socat = ZenraTo.BootloaderStandIn.StartPtyPair(directory, out hostPort, out devicePort);
            HostPort = hostPort;
            device = new SerialPort(devicePort, 38400);
            device.Open();
            new Thread(() => Serve(device.BaseStream)) { IsBackground = true }.Start();
        }

        public string HostPort { get; private set; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Answers command with these replies in turn (the last one stays).
        /// </summary>
        public void Reply(string command, params string[] replies)
        {
            Replies[command] = new Queue<string>(replies);
        }

        private string Answer(string command)
        {
            Queue<string> queue;
            lock (Replies)
            {
                if (Replies.TryGetValue(command, out queue))
                    return queue.Count > 1 ? queue.Dequeue() : queue.Peek();
            }
            switch (command)
            {
                case "STI": return "?";
                case "AT@1": return Version;
                case "1270959306": return "1270959296";
                default: return "OK";
            }
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        Interlocked.Increment(ref Connections);
                        Serve(client.GetStream());
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(Stream stream)
        {
            try
            {
                var line = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b != '\r')
                    {
                        line.Append((char)b);
                        continue;
                    }
                    string command = line.ToString();
                    line.Clear();
                    Received.Enqueue(command);
                    byte[] reply = Encoding.ASCII.GetBytes(Answer(command).Replace('\n', '\r') + "\r\r>");
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception)
            {
                // The other side went away or the port was closed.
            }
        }

        /// <summary>
        /// Sends text unasked on the pty, as an adapter's late output.
        /// </summary>
        public void Send(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            device.BaseStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Stop();
            device?.Close();
            if (socat != null && !socat.HasExited)
                socat.Kill();
        }
    }
}
