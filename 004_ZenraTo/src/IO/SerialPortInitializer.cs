using System.IO.Ports;
using System.IO;
using ZenraTo.Commands;
using ZenraTo.IO;

namespace ZenraTo.IO
{
	/// <summary>
	/// SerialPortInitializer initializes the serial port with the proper settings.
	/// </summary>
    public class SerialPortInitializer
    {
		private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		private SerialPort serialPort;
		private ushort deviceID;

		/// <summary>
		/// Exposes the open port's stream; reading it before the port is open throws, so it is
		/// valid only after construction succeeds.
		/// </summary>
		public Stream Stream { get { return serialPort.BaseStream; } }
		public SerialPort SerialPort { get { return serialPort; } }

		/// <summary>
		/// Initialize an object of type SerialPortInitializer.
		/// </summary>
		/// <param name="serialPortName">Name of the serial port.</param>
		/// <param name="baudRate">The baud rate.</param>
		/// <param name="deviceID">ID of the device.</param>
		public SerialPortInitializer(
			string serialPortName, int baudRate,
			ushort deviceID)
		{
			// The device ID must be stored before connect runs, because connect chooses RTS and
			// handshake settings from it.
			this.deviceID = deviceID;

			serialPort = new SerialPort(serialPortName);

			// The constructor opens the port at once, so an unavailable or busy port name makes
			// construction throw.
			connect(baudRate);
		}
        
		/// <summary>
		/// Connects the specified baud rate.
		/// </summary>
		/// <param name="baudRate">The baud rate.</param>
		/// <returns></returns>
		bool connect(int baudRate)
		{
			serialPort.BaudRate = baudRate;
			// Only the four models listed below keep RTS raised on open; every other ID falls to
			// None.
			CommRtsControl rtsControl = CommRtsControl.SetOnOpen;

			switch (deviceID)
			{
				case DeviceID.OBDLink_CI:
				case DeviceID.OBDLink:
				case DeviceID.OBDLink_S:
				case DeviceID.OBDLink_SX:
					rtsControl = CommRtsControl.SetOnOpen;
					break;

				default:
					rtsControl = CommRtsControl.None;
					break;
			}

			// FlowControl and SetDtrOnRtsOffOnOpen are never chosen by the switch above, so only
			// the None and SetOnOpen paths run as written.
			if (rtsControl == CommRtsControl.FlowControl)
			{
				serialPort.Handshake = Handshake.RequestToSend;
			}
			else
			{
				serialPort.Handshake = Handshake.None;
			}

			// With None, RtsEnable and DtrEnable keep the SerialPort defaults.
			if (rtsControl == CommRtsControl.SetOnOpen)
			{
				serialPort.RtsEnable = true;
			}
			else if (rtsControl == CommRtsControl.SetDtrOnRtsOffOnOpen)
			{
				serialPort.RtsEnable = false;
				serialPort.DtrEnable = true;
			}

			// The hardware settings are set by DeviceID, some have fixed RTS/DTR settings,
			// some none.

			serialPort.ReadTimeout = 1000;
			// Reads time out after 1 s and writes after 2 s.
			serialPort.WriteTimeout = 2000;

			// All settings must be applied before Open so the adapter sees the right line states
			// from the start.
			serialPort.Open();

			return true;
		}
	}
}
