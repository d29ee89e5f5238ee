using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MidaRo.Tests.VehicleInterfaces
{
    /// <summary>
    /// A scripted ELM327-like adapter behind the Bluetooth stand-in: it listens on 127.0.0.1, takes
    /// commands ending in '\r' and answers each with the lines Answer gives, then the '>' prompt.
    /// Hidden setup strings reach it as their ids (the StringTable stand-in); those it does not
    /// know get "OK".
    /// </summary>
    internal sealed class ElmPeer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        public readonly Dictionary<string, Queue<string>> Replies = new Dictionary<string, Queue<string>>();
        public string Version = "ELM327 v1.4.3";
        public int Connections;

        public ElmPeer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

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

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        Interlocked.Increment(ref Connections);
                        var stream = client.GetStream();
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
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
