/*
 * Opens an FTDI adapter through a KeepAliveSource and returns a stream ready for ELM traffic.
 * GetStream builds a new source and probes each baud rate with a short timeout until a probe
 * command succeeds. If the working rate is not 500000, it then asks the adapter to switch, checks
 * the reply and banner, and moves the local rate to match. The working rate is written back to
 * interfaceDescription, so the next connection tries that rate first. The long traffic timeouts
 * are applied last, and a LoggingStream wraps the source when logging is configured.
 */
#pragma warning disable 1591

using System;
using System.IO;
using System.Linq;

using FTD2XX_NET;

using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;

#pragma warning restore 1591

internal sealed class OBDLinkSXConnection : IDisposable, Transport
{
	#region Fields

	private readonly Int32[]                       baudRates;
	private readonly OBDLinkSXInterfaceDescription interfaceDescription;
	private readonly LoggingConfiguration          loggingConfiguration;
	private          KeepAliveSource               serialStream;

	#endregion

	#region Constructors

	/// <summary>
	/// Probes the given baud rates (the description's last working one first) and then switches
	/// the adapter to 500000. A null loggingConfiguration logs nothing.
	/// </summary>
	public OBDLinkSXConnection(OBDLinkSXInterfaceDescription interfaceDescription, Int32[] baudRates, LoggingConfiguration loggingConfiguration = null)
	{
		this.interfaceDescription = interfaceDescription;
		this.baudRates            = baudRates;
		this.loggingConfiguration = loggingConfiguration;
	}//OBDLinkSXConnection

	#endregion

	#region Properties

	public Boolean IsReliable() => true;

	#endregion

	#region Methods

	public Stream GetStream()
	{
		// Each call creates a fresh source. Open disposes the earlier one.
		this.serialStream = new KeepAliveSource();

		try
		{
			this.InitializeConnection();
			this.UpdateSerialConnection();
		}
		catch (FTDIException e)
		{
			// Only the not-found and not-opened statuses become InterfaceNotConnected. All other
			// FTDI errors are rethrown unchanged.
			if (e.Status == FTD2XX_NET.FTDI.FT_STATUS.FT_DEVICE_NOT_FOUND ||
			    e.Status == FTD2XX_NET.FTDI.FT_STATUS.FT_DEVICE_NOT_OPENED)
				throw new VehicleInterfaceException(VehicleInterfaceExceptionType.InterfaceNotConnected, e);

			throw;
		}

		// These timeouts replace the 400 ms read timeout used while probing and apply to all later
		// traffic.
		this.serialStream.ReadTimeout  = 15500;
		this.serialStream.WriteTimeout = 200;

		var result = (Stream)this.serialStream;

		if (this.loggingConfiguration != null)
			result = new LoggingStream(this.serialStream, this.loggingConfiguration);

		return result;
	}//GetStream

	private void InitializeConnection()
	{
		// A short read timeout makes a wrong baud rate fail quickly instead of stalling the probe.
		this.serialStream.ReadTimeout = 400;

		var baudRates = this.baudRates;

		// For example, rates {38400, 115200, 500000} with LastBaudRate 115200 are tried as
		// {115200, 38400, 500000}. A value of zero means no rate is recorded, so the given order
		// is kept.
		if (this.interfaceDescription.LastBaudRate != 0)
			baudRates = new Int32[] { this.interfaceDescription.LastBaudRate }.Concat(this.baudRates.Where(
			    baudRate => baudRate != this.interfaceDescription.LastBaudRate)).ToArray();

		foreach (var baudRate in baudRates)
		{
			this.serialStream.SetBaudRate(baudRate);
			// The source is opened for every rate tried. A failed probe resets it before the next
			// attempt.
			this.serialStream.Open(interfaceDescription.SerialNumber);

			try
			{
				this.SendProbeCommand();
				return;
			}
			catch (Exception)
			{
				this.serialStream.Reset();
			}
		}

		// This is reached only when every rate failed or the array was empty.
		throw new ELM327Exception(StringTable.GetString(1270957807), (String)null);
	}//InitializeConnection

	private void UpdateSerialConnection()
	{
		// No renegotiation is needed when the probe already succeeded at 500000.
		if (this.serialStream.GetBaudRate() != 500000)
		{
			// leaveOpen is true, so disposing the writer leaves serialStream open.
			using (var writer = new StreamWriter(this.serialStream,
				System.Text.Encoding.ASCII, 128, true))
			{
				writer.AutoFlush = true;
				string command = String.Format(StringTable.GetString(1270957752), 500000);
				writer.Write(command + StringTable.GetString(1270958598));
				// Replies are read as fixed 13-byte blocks. If the first block equals the command
				// just written, it is the adapter's echo and the real reply is in the next block.
				string response = System.Text.Encoding.ASCII.GetString(this.serialStream.ReadBytes(13));

				if (response == command)
					response = System.Text.Encoding.ASCII.GetString(this.serialStream.ReadBytes(13));

				// The local rate changes only after the reply matches the table text that the
				// reset command also expects.
				if (response != StringTable.GetString(1270959296))
					throw new ELM327Exception(StringTable.GetString(1270957737), (String)null);

				this.serialStream.SetBaudRate(500000);

				// After switching, a block read at the new rate must start with the table prefix,
				// otherwise the switch is treated as failed.
				string banner = System.Text.Encoding.ASCII.GetString(this.serialStream.ReadBytes(13));

				if (banner == null || !banner.StartsWith(StringTable.GetString(1270957699)))
					throw new ELM327Exception(StringTable.GetString(1270957737), (String)null);

				// A carriage return is sent at the new rate once the banner check passes.
				writer.Write('\r');
			}
		}

		// This line runs on both paths, so a connection that was already at 500000 is recorded
		// too.
		interfaceDescription.LastBaudRate = this.serialStream.GetBaudRate();
	}//UpdateSerialConnection

	/// <summary>
	/// Drops a line left from an earlier attempt; GetStream opens the adapter.
	/// </summary>
	public void Open()
	{
		// Open only tears down an earlier line. The adapter is actually opened by GetStream.
		this.Dispose();
	}//Open

	public void Disconnect()
	{
		if (this.serialStream != null && this.serialStream.IsOpen())
			this.serialStream.Reset();
	}//Disconnect

	public void Dispose()
	{
		this.Disconnect();

		if (this.serialStream != null)
			this.serialStream.Dispose();
	}//Dispose

	private void SendProbeCommand()
	{
		// The probe gets up to two retries with no delay between them, but only for failures the
		// unknown-command filter classes as transient.
		RetryPolicy policy = new RetryPolicy();
		policy.AddTransientFilter(new ElmUnknownCommandFilter());
		policy.SetRetryCount(2);
		policy.SetRetryDelay(0);

		ElmCommand command = new ElmCommand(this.serialStream, StringTable.GetString(1270958946), true, policy);
		command.Execute();
	}//SendProbeCommand

	#endregion
}
