/*
 * Runs ZenraToBootloader.exe under mono as a child process for tests, placed on one end of a socat
 * pty pair or on a TCP port. It also writes firmware files and test images for that process. Each
 * instance owns a temporary directory that holds the pty links and image.bin. image.bin is where
 * the process keeps the uploaded image, and Image reads it back. Every started process is recorded
 * in _processes, and Dispose kills them newest first before deleting the directory.
 * WriteFirmwareFile lays out a header of device IDs, one 16-byte record per entry, and then the
 * images back to back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace MidaRo.Tests.ZenraTo
{
    /// <summary>
    /// Starts a socat pty pair and the stand-in bootloader (stubs/ZenraToBootloader) on one end;
    /// the program's side opens HostPort. Mono's SerialPort opens a pty only with the preload
    /// library of stubs/ptypreload in LD_PRELOAD of the test process (.ci/run sets it).
    /// </summary>
    internal sealed class BootloaderStandIn : IDisposable
    {
        private readonly string _dir;
        private readonly List<Process> _processes = new List<Process>();

        public string HostPort { get; private set; }
        public string ImagePath { get; private set; }
        public int TcpPort { get; private set; }

        public BootloaderStandIn(string options, bool tcp = false)
        {
            // Eight hex digits of a GUID give each instance its own directory, so concurrent
            // instances share neither pty links nor image files.
            _dir = Path.Combine(Path.GetTempPath(), "zenrato-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(_dir);
            ImagePath = Path.Combine(_dir, "image.bin");
            // With tcp the process gets "--tcp 0", and the port it actually uses is parsed from
            // its ready line below.
            string where = "--tcp 0";
            if (!tcp)
            {
                string hostPort, devicePort;
                // socat is recorded first, so Dispose kills it last, after the process that uses
                // its device end.
                _processes.Add(StartPtyPair(_dir, out hostPort, out devicePort));
                HostPort = hostPort;
                where = "--port " + devicePort;
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenraToBootloader.exe");
            var standIn = Start("mono", exe + " " + where + " --image " + ImagePath + " " + options);
            // This blocks until the process prints its first line. A null line means it closed
            // stdout without printing, so the exception reports its stderr instead.
            string ready = standIn.StandardOutput.ReadLine();
            if (ready == null || !ready.StartsWith("ready", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Stand-in did not start: " + standIn.StandardError.ReadToEnd());
            }
            if (tcp)
            {
                // Substring(6) skips "ready" and one separator; for example, "ready 40123" gives
                // 40123.
                TcpPort = int.Parse(ready.Substring(6));
            }
        }

        /// <summary>
        /// Starts socat with a pty pair linked as "host" and "device" in the directory.
        /// </summary>
        internal static Process StartPtyPair(string directory, out string hostPort, out string devicePort)
        {
            // The preload is checked before socat starts, so a missing LD_PRELOAD fails with this
            // message rather than later, when the pty is opened.
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("libptypreload", StringComparison.Ordinal) < 0)
            {
                throw new InvalidOperationException("Serial tests need LD_PRELOAD=<repo>/stubs/ptypreload/bin/libptypreload.so (see README).");
            }
            hostPort = Path.Combine(directory, "host");
            devicePort = Path.Combine(directory, "device");
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + hostPort + " pty,raw,echo=0,link=" + devicePort) { UseShellExecute = false });
            // The loop waits up to 100 × 50 ms, or 5 s, for both links. If they never appear,
            // socat is still returned, and the failure shows when the port is opened.
            for (int i = 0; i < 100 && !(File.Exists(hostPort) && File.Exists(devicePort)); i++)
            {
                Thread.Sleep(50);
            }
            return socat;
        }

        private Process Start(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _processes.Add(process);
            return process;
        }

        public byte[] Image
        {
            // This returns null when no image file exists yet. An erased device leaves an existing
            // empty file, which the erase fact expects as an empty array.
            get { return File.Exists(ImagePath) ? File.ReadAllBytes(ImagePath) : null; }
        }

        public void Dispose()
        {
            // Kills run newest first; InvalidOperationException, which is thrown for a process
            // that has already exited, is ignored so the other processes are still killed.
            foreach (var process in Enumerable.Reverse(_processes))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(2000);
                }
                catch (InvalidOperationException)
                {
                }
            }
            try
            {
                // A failed delete is ignored, so Dispose does not throw over a leftover temporary
                // directory.
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Writes a firmware file (layout in FirmwareFile) with one normal image for bootloaders
        /// 0.0 to 255.255.
        /// </summary>
        public static string WriteFirmwareFile(string path, byte[] image, params ushort[] deviceIds)
        {
            // Next and Error of -1 mark an image with no follow-up for either outcome.
            return WriteFirmwareFile(path, deviceIds, new Entry(0, -1, -1, image));
        }

        /// <summary>
        /// One image of a firmware file: kind (0 normal, 1 verification), next and error index.
        /// </summary>
        public class Entry
        {
            public byte Kind;
            public sbyte Next, Error;
            public byte[] Image;

            public Entry(byte kind, sbyte next, sbyte error, byte[] image)
            {
                Kind = kind;
                Next = next;
                Error = error;
                Image = image;
            }
        }

        public static string WriteFirmwareFile(string path, ushort[] deviceIds, params Entry[] entries)
        {
            // The header starts with ASCII "ZTFW", then the bytes 1 and 0, then the device count
            // as one byte. Each ID follows as two bytes, high byte first; for example, ID 0x1234
            // adds 12 34.
            var file = new List<byte>(Encoding.ASCII.GetBytes("ZTFW")) { 1, 0, (byte)deviceIds.Length };
            foreach (ushort id in deviceIds)
            {
                file.Add((byte)(id >> 8));
                file.Add((byte)id);
            }
            file.Add((byte)entries.Length);
            // Each entry record is 16 bytes: 8 single bytes, a 4-byte offset and a 4-byte length.
            // The first image therefore starts right after all records. With one device ID and
            // three entries, the header is 4+3+2+1 = 10 bytes, so the first offset is 10 + 48 =
            // 58.
            int offset = file.Count + 16 * entries.Length;
            foreach (var entry in entries)
            {
                // Next and Error are signed bytes cast to byte, so -1 is stored as 255.
                file.AddRange(new byte[] { entry.Kind, 0, 0, 0, 255, 255, (byte)entry.Next, (byte)entry.Error });
                file.AddRange(BigEndian(offset));
                file.AddRange(BigEndian(entry.Image.Length));
                // Offsets accumulate in entry order, which matches the order in which the second
                // loop appends the images.
                offset += entry.Image.Length;
            }
            foreach (var entry in entries)
            {
                file.AddRange(entry.Image);
            }
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        private static byte[] BigEndian(int value)
        {
            // The most significant byte comes first; for example, 58 gives 00 00 00 3A.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// An image holding every byte value, the framing bytes 04, 05 and 55 among them.
        /// </summary>
        public static byte[] TestImage(int length)
        {
            var image = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // Since 7 is odd, i*7 takes all 256 byte values in each run of 256 bytes. Adding
                // i/256 shifts each later run, so i=0 gives 0 and i=256 gives 1793 mod 256 = 1.
                // Lengths under 256 do not cover every value.
                image[i] = (byte)(i * 7 + i / 256);
            }
            return image;
        }
    }
}
