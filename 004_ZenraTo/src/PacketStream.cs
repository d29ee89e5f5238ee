/*
 * Frames payloads for the device link and unframes replies over any Stream. SendPacket appends a
 * big-endian CCITT CRC and escapes control bytes with DLE via StuffData. It then prefixes two STX
 * bytes, appends ETX and writes the whole packet in one Write call. GetPacket reverses this: it
 * skips junk until an STX pair, unescapes bytes until an unescaped ETX, then checks and strips the
 * CRC with CheckAndRemoveCrc. Stream is exposed so callers can adjust its timeouts directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NLog;

using Cyreza.CyrezaLib;

namespace ZenraTo {
    public class PacketStream {
        /// <summary>
        /// The minimum time to wait between send attempts
        /// </summary>
        const int MinTxTimeout = 100;

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// number of milliseconds to wait after 0 bytes read
        /// </summary>
        const int TxWaitTime = 10;

        /// <summary>
        /// Underlying IO Stream for this PackerStream
        /// </summary>
        Stream _stream;
        public Stream Stream { get { return _stream; } }

        /// <summary>
        /// Requires both directions; SendPacket, Write and GetPacket each check only the direction
        /// they need.
        /// </summary>
        public bool IsOpen {
            get { return Stream.CanRead && Stream.CanWrite; }
        }

        /// <summary>
        /// Create a new packet Stream
        /// </summary>
        /// <param name="stream">Underlying IO Stream</param>
        public PacketStream(Stream stream) {
            this._stream = stream;
        }

        /// <summary>
        /// Send a packet to the device
        /// the data will be stuffed with STX/ETX and
        /// 2 byte CRC attached before sending.
        /// Data stuffing will be done automatically.
        /// </summary>
        /// <param name="data">Unstuffed data without STX/ETX/CRC</param>
        public int SendPacket(byte[] data) {

            if (data == null) {
                throw new ArgumentNullException("data");
            }

            if (Stream == null || !Stream.CanWrite) {
                throw new InvalidOperationException("Stream is closed.");
            }

            List<byte> packet = new List<byte>(data);
            // The CRC covers only the unstuffed payload and is appended high byte first; payload
            // and CRC are then stuffed together, which GetPacket relies on when it treats the last
            // two unescaped bytes as the CRC.
            UInt16 crc = CRC.CCITT.GetCRC(data);
            packet.Add((byte)((crc >> 8) & 0xFF));
            packet.Add((byte)((crc >> 0) & 0xFF));
            packet = new List<byte>(StuffData(packet.ToArray()));

            //add sync bytes
            packet.InsertRange(0, new byte[] { PacketControlByte.STX, PacketControlByte.STX });

            //add EOT
            packet.Add(PacketControlByte.ETX);

            Write(packet.ToArray(), 0, packet.Count);
            // Returns the framed length, not the payload length: a 3-byte payload with no control
            // bytes gives 3 + 2 CRC + 2 STX + 1 ETX = 8.
            return packet.Count;
        }

        /// <summary>
        /// Each DLE, ETX or STX byte gets a DLE before it, so output grows by one byte per control
        /// byte; null input gives null.
        /// </summary>
        static byte[] StuffData(byte[] data) {
            if (data == null)
                return null;

            List<byte> result = new List<byte>();
            foreach (var item in data) {
                switch (item) {
                    case PacketControlByte.DLE:
                    case PacketControlByte.ETX:
                    case PacketControlByte.STX:
                        result.Add(PacketControlByte.DLE);
                        break;
                }
                result.Add(item);
            }
            return result.ToArray();
        }

        private void Write(byte[] buffer, int offset, int count) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            if (Stream == null || !Stream.CanWrite) {
                throw new InvalidOperationException("Stream is closed.");
            }

            try {
                Stream.Write(buffer, offset, count);
            } catch(IOException e) {
                _logger.Debug("Write IOException", e);
                throw;
            }
        }

        /// <summary>
        /// Read a packet from the device
        /// </summary>
        /// <returns></returns>
        public byte[] GetPacket() {
            if (Stream == null || !Stream.CanRead) {
                throw new InvalidOperationException("Stream is closed.");
            }

            bool packetEnd = false;
            bool packetStart = false;
            byte prevByte = 0;

            const int MaxJunkBytes = 16;
            int rxJunkCount = 0;

            List<byte> data = new List<byte>();
            List<byte> junk = new List<byte>();

            while (!packetEnd) {
                var readByte = this.Stream.ReadByte();
                // A negative ReadByte result means end of stream, reported as a timeout so callers
                // treat it like a missing reply.
                if(readByte < 0) {
                    throw new TimeoutException("Read 0 Bytes");                    
                }

                var currentByte = (byte)(readByte);
                if (!packetStart) {
                    //wait for SYNC bytes 0x55,0x55
                    if (prevByte == PacketControlByte.STX && currentByte == PacketControlByte.STX) {
                        // The first STX of the pair was counted as junk when it arrived, so only a
                        // count above one means real junk came first.
                        if(rxJunkCount > 1) {
                            _logger.Trace("Junk received before STX: {0} bytes [{1}]", rxJunkCount, string.Join(",", junk.Select(x => x.ToString("X2")).ToArray()));
                        }
                        packetStart = true;
                    }
                    else {
                        junk.Add(currentByte);
                        rxJunkCount++;
                        // Gives up with a TimeoutException after more than MaxJunkBytes bytes
                        // without a sync pair, so callers handle it like a missed reply.
                        if (rxJunkCount > MaxJunkBytes) {
                            _logger.Trace("Junk received before STX: {0} bytes [{1}]", rxJunkCount, string.Join(",", junk.Select(x => x.ToString("X2")).ToArray()));
                            throw new TimeoutException(string.Format("More than {0} junk bytes read", MaxJunkBytes));
                        }
                    }
                    prevByte = currentByte;
                }
                else {
                    // A byte after a DLE escape is taken literally even if it is ETX or DLE, and
                    // prevByte is cleared so an escaped DLE does not escape the next byte.
                    if (prevByte == PacketControlByte.DLE) {
                        data.Add(currentByte);
                        prevByte = 0;
                    }
                    else {
                        if (currentByte == PacketControlByte.ETX)
                            packetEnd = true;
                        else if (currentByte == PacketControlByte.DLE) //ignore repeat stuffing byte[0x05]
                            prevByte = currentByte;
                        else
                            data.Add(currentByte);
                        prevByte = currentByte;
                    }
                }
            }
            // Fewer than two data bytes also fail here.
            if (!CheckAndRemoveCrc(data)) {
                throw new OperationErrorException("CRC mismatch");
            }
            return data.ToArray();
        }

        /// <summary>
        /// The last two bytes are read as a big-endian CRC and removed from the list in place, so
        /// the caller is left holding only the payload; e.g. trailing 0x12, 0x34 gives 0x1234,
        /// compared with the CRC of the remaining bytes.
        /// </summary>
        bool CheckAndRemoveCrc(List<byte> packet) {
            if (packet.Count < 2) {
                return false;
            }
            ushort crc = (ushort)(packet[packet.Count - 2] << 8 | (packet[packet.Count - 1]) & 0xFF);
            packet.RemoveRange(packet.Count - 2, 2);
            if ((CRC.CCITT.GetCRC(packet.ToArray())) == crc) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits with no separator, e.g. 0x0A, 0xFF gives
        /// "0AFF"; null gives an empty string.
        /// </summary>
        public static string PacketToString(byte[] packet) {
            string result = "";
            if (packet != null) {
                foreach (var item in packet) {
                    result += string.Format(CultureInfo.InvariantCulture, "{0:X2}", item);
                }
            }
            return result;
        }

        public void Flush() {
            if (_stream != null) {
                _stream.Flush();
            }
        }
    }
}
