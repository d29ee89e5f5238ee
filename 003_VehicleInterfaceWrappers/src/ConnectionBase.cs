/*
 * Wraps an ELM-style adapter behind a single communication stream. The constructor stores the
 * stream first and then builds six command objects, and every one of them writes to that same
 * stream. Subclasses provide Initialize and PerformRequest, and they address frames through
 * SetRequestId and SetResponseId. Both of those check the id against a 12-bit range before
 * anything is sent. The response id is remembered only after its command succeeds, so
 * GetResponseId keeps returning the last id the adapter accepted.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;

using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;

#pragma warning restore 1591

internal abstract class ConnectionBase : IElmConnection
{
	#region Fields

	private Stream           communicationStream;
	private UInt32           address;
	private AtCommandBase    resetCommand;
	private ElmSettings      echoSetting;
	private ElmSettings      lineFeedsSetting;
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
		// The stream has to be set before InitializeCommands runs, because each command takes
		// GetStream() when it is built. In the opposite order every command would hold a null
		// stream.
		this.SetStream(communicationStream);
		this.InitializeCommands();
	}//ConnectionBase

	#endregion

	#region Properties

	public abstract Boolean SupportsBusyResponsesBlocking();

	public abstract Boolean CanSendMultiFrameMessages();

	public abstract Boolean SupportsLongMessages();

	#endregion

	#region Abstract Methods

	public abstract void Initialize(UInt32 requestId, UInt32 responseId);

	public abstract IEnumerable<VehicleResponse> PerformRequest(Byte[] requestBytes, Int32 id, Int32? expectedBytes = null, bool busyResponses = false);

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

	protected UInt32 GetResponseId()
	{
		return this.address;
	}//GetResponseId

	private void StoreAddress(UInt32 value)
	{
		this.address = value;
	}//StoreAddress

	private void InitializeCommands()
	{
		// Only the reset command uses the exact-text constructor and has retries turned on. Its
		// single reply line must match the expected text, ignoring case, or the command fails with
		// its own error message.
		this.resetCommand          = new AtCommandBase(this.GetStream(), StringTable.GetString(1270959306), StringTable.GetString(1270959296), StringTable.GetString(1270959287), true);
		this.echoSetting           = new ElmSettings(this.GetStream(), StringTable.GetString(1270959481), false);
		this.lineFeedsSetting      = new ElmSettings(this.GetStream(), StringTable.GetString(1270959471), false);
		this.headerCommand         = new ProtocolCommand(this.GetStream(), StringTable.GetString(1270959461), false);
		this.addressCommand        = new ProtocolCommand(this.GetStream(), StringTable.GetString(1270959450), false);
		this.closeCommand          = new ElmCommand(this.GetStream(), StringTable.GetString(1270959438), false, null);
	}//InitializeCommands

	public virtual void Reset()
	{
		this.resetCommand.Execute();
	}//Reset

	public virtual void SetEchoEnabled(Boolean enabled)
	{
		// The flag is stored on the setting object first so that the following Execute sends the
		// updated state.
		this.echoSetting.SetEnabled(enabled);
		this.echoSetting.Execute();
	}//SetEchoEnabled

	public virtual void SetLineFeedsEnabled(Boolean enabled)
	{
		this.lineFeedsSetting.SetEnabled(enabled);
		this.lineFeedsSetting.Execute();
	}//SetLineFeedsEnabled

	protected void SetRequestId(UInt32 value)
	{
		// 4095 is 0xFFF, the largest 12-bit id. For example, 2016 (0x7E0) passes, while 4096
		// throws ELM327Exception before any text reaches the adapter.
		this.Require(value <= 4095u, StringTable.GetString(1270959421));
		// The id is formatted with a table-supplied format string and becomes the header command's
		// argument.
		String text = value.ToString(StringTable.GetString(1270959380));
		this.headerCommand.SetArgument(text);
		this.headerCommand.Execute();
	}//SetRequestId

	protected void SetResponseId(UInt32 value)
	{
		// The range check and formatting are the same as in SetRequestId, but here they feed the
		// address command.
		this.Require(value <= 4095u, StringTable.GetString(1270959421));
		String text = value.ToString(StringTable.GetString(1270959380));
		this.addressCommand.SetArgument(text);
		this.addressCommand.Execute();
		// The address is stored only after Execute returns. If the command throws, GetResponseId
		// keeps the previous value.
		this.StoreAddress(value);
	}//SetResponseId

	protected void Close()
	{
		this.closeCommand.Execute();
	}//Close

	protected void Require(Boolean condition, String message)
	{
		// Any failed precondition becomes an ELM327Exception that carries only the message.
		if (!condition)
			throw new ELM327Exception(message, (String)null);
	}//Require

	#endregion
}
