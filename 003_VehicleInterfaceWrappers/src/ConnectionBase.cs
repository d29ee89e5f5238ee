#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;

using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;

#pragma warning restore 1591

/// <summary>
/// Holds the adapter stream and builds every setup command once, each bound to that same stream.
/// </summary>
internal abstract class ConnectionBase : IVehicleInterface2
{
	#region Fields

	private Stream           communicationStream;
	private UInt32           address;
	private AtCommandBase    initialCommand;
	private ElmSettings      optionSetting;
	private ElmSettings      adaptiveTimingSetting;
	private ProtocolCommand  headerCommand;
	private ProtocolCommand  addressCommand;
	private ElmCommand       closeCommand;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ConnectionBase"/> class.
	/// </summary>
	/// <param name="communicationStream">The communication stream.</param>
	public ConnectionBase(Stream communicationStream)
	{
		// The stream must be set first, because InitializeCommands passes GetStream() to each
		// command as it is built. Reversing these calls would give every command a null stream.
		this.SetStream(communicationStream);
		this.InitializeCommands();
	}//ConnectionBase

	#endregion

	#region Properties

	public abstract Boolean AdaptiveTimingEnabled { get; }

	public abstract Boolean OptionEnabled { get; }

	#endregion

	#region Abstract Methods

	public abstract void HsCanActivation(UInt32 id, UInt32 filter);

	public abstract IEnumerable<VehicleResponse> InfoTypeTransfer(Byte[] id, Int32 tries, Int32? index = null, bool wantsErrors = false);

	#endregion//Abstract Methods

	#region Methods

	/// <summary>
	/// Gets the underlying communication stream.
	/// </summary>
	/// <returns>The communication stream.</returns>
	protected Stream GetStream()
	{
		return this.communicationStream;
	}//GetStream

	private void SetStream(Stream value)
	{
		this.communicationStream = value;
	}//SetStream

	protected UInt32 GetAddress()
	{
		return this.address;
	}//GetAddress

	private void StoreAddress(UInt32 value)
	{
		this.address = value;
	}//StoreAddress

	private void InitializeCommands()
	{
		this.initialCommand        = new AtCommandBase(this.GetStream(), StringTable.GetString(1270959306), StringTable.GetString(1270959296), StringTable.GetString(1270959287), true);
		this.optionSetting         = new ElmSettings(this.GetStream(), StringTable.GetString(1270959481), false);
		this.adaptiveTimingSetting = new ElmSettings(this.GetStream(), StringTable.GetString(1270959471), false);
		this.headerCommand         = new ProtocolCommand(this.GetStream(), StringTable.GetString(1270959461), false);
		this.addressCommand        = new ProtocolCommand(this.GetStream(), StringTable.GetString(1270959450), false);
		this.closeCommand          = new ElmCommand(this.GetStream(), StringTable.GetString(1270959438), false, null);
	}//InitializeCommands

	public virtual void RunInitialCommand()
	{
		this.initialCommand.Execute();
	}//RunInitialCommand

	public virtual void SetOption(Boolean enabled)
	{
		// The new state is set before Execute so that the command sends it.
		this.optionSetting.SetEnabled(enabled);
		this.optionSetting.Execute();
	}//SetOption

	public virtual void SetAdaptiveTiming(Boolean enabled)
	{
		this.adaptiveTimingSetting.SetEnabled(enabled);
		this.adaptiveTimingSetting.Execute();
	}//SetAdaptiveTiming

	protected void SetHeader(UInt32 value)
	{
		// 4095 is the largest 12-bit value. Anything above it is rejected before any command is
		// sent.
		this.Require(value <= 4095u, StringTable.GetString(1270959421));
		String text = value.ToString(StringTable.GetString(1270959380));
		this.headerCommand.SetArgument(text);
		this.headerCommand.Execute();
	}//SetHeader

	protected void SetAddress(UInt32 value)
	{
		this.Require(value <= 4095u, StringTable.GetString(1270959421));
		String text = value.ToString(StringTable.GetString(1270959380));
		this.addressCommand.SetArgument(text);
		this.addressCommand.Execute();
		// The address is stored only after Execute returns. If the command throws, GetAddress
		// keeps the previous value.
		this.StoreAddress(value);
	}//SetAddress

	protected void Close()
	{
		this.closeCommand.Execute();
	}//Close

	/// <summary>
	/// Throws an ELM327Exception with the given message when the condition is false.
	/// </summary>
	protected void Require(Boolean condition, String message)
	{
		if (!condition)
			throw new ELM327Exception(message, (String)null);
	}//Require

	#endregion
}
