#pragma warning disable 1591

using System;
using System.IO;
using System.Text.RegularExpressions;

#pragma warning restore 1591

/// <summary>
/// Sends a fixed label and checks that the single-line reply equals an expected text or matches a
/// pattern.
/// </summary>
internal class AtCommandBase : ElmCommandBase
{
	#region Fields

	protected String label;
	protected String expectedText;
	protected Regex  expectedPattern;
	protected String errorMessage;
	private   String lastValue;

	#endregion

	#region Constructors

	public AtCommandBase(Stream stream, String label, Regex expectedPattern, String errorMessage, Boolean useRetries = false)
		: base(stream, useRetries, null)
	{
		this.label           = label;
		this.expectedPattern = expectedPattern;
		this.errorMessage    = errorMessage;
	}//AtCommandBase

	public AtCommandBase(Stream stream, String label, String expectedText, String errorMessage, Boolean useRetries = false)
		: base(stream, useRetries, null)
	{
		this.label        = label;
		this.expectedText = expectedText;
		this.errorMessage = errorMessage;
	}//AtCommandBase

	/// <summary>
	/// A setting command: any single reply line that is not an error line is accepted.
	/// </summary>
	public AtCommandBase(Stream stream, String label, Boolean useRetries)
		: this(stream, label, new Regex(".*"), null, useRetries)
	{
	}//AtCommandBase

	#endregion

	#region Properties

	/// <summary>
	/// The text last sent, as the subclasses that build their text record it.
	/// </summary>
	protected String CommandText { get; set; }

	/// <summary>
	/// A readable description of the text last sent.
	/// </summary>
	protected String Description { get; set; }

	#endregion

	#region Methods

	public String GetLastValue()
	{
		return this.lastValue;
	}//GetLastValue

	private void SetLastValue(String value)
	{
		this.lastValue = value;
	}//SetLastValue

	protected override String GetCommand()
	{
		return this.label;
	}//GetCommand

	protected override void HandleResponse(String[] rawResponse)
	{
		// Exactly one reply line is required.
		this.ValidateResponse(rawResponse.Length == 1, StringTable.GetString(1270959171));

		String response = rawResponse[0];

		// Expected text takes precedence over the pattern and is compared ignoring case. A command
		// built with neither raises InvalidOperationException rather than a reply error.
		if (!String.IsNullOrEmpty(this.expectedText))
			this.ValidateResponse(String.Equals(response, this.expectedText, StringComparison.InvariantCultureIgnoreCase), this.errorMessage);
		else if (this.expectedPattern != null)
			this.ValidateResponse(this.expectedPattern.IsMatch(response), this.errorMessage);
		else
			throw new InvalidOperationException(StringTable.GetString(1270957668));

		// Recorded only after validation passes.
		this.SetLastValue(response);
	}//HandleResponse

	#endregion
}
