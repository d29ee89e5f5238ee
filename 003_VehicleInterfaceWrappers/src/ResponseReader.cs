/*
 * Sends a payload as hex text and turns the adapter's reply lines into byte arrays. The caller
 * sets the payload and, optionally, an expected byte count before execution, then reads
 * GetResponses afterwards. In a plain reply each line becomes its own array. A reply containing a
 * line that starts with "1:" is treated as multi-frame: the first line holds the total byte count
 * in hex, and the remaining indexed lines are joined into a single array.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;

using MidaRo.Infrastructure;
using MidaRo.VehicleInterfaceWrappers.ELM327;

#pragma warning restore 1591

internal sealed class ResponseReader : ElmCommandBase
{
	#region Fields

	private byte[]                     payload       = null;
	private System.Collections.Generic.IEnumerable<byte[]> responses     = null;
	private System.Int32?              expectedBytes = null;

	private String                request = null;

	#endregion

	#region Constructors

	public ResponseReader(System.IO.Stream stream)
		: base(stream)
	{
	}

	#endregion

	#region Methods

	public byte[] GetPayload()
	{
		return this.payload;
	}

	public void SetPayload(byte[] value)
	{
		this.payload = value;
	}

	public System.Collections.Generic.IEnumerable<byte[]> GetResponses()
	{
		return this.responses;
	}

	private void SetResponses(System.Collections.Generic.IEnumerable<byte[]> value)
	{
		this.responses = value;
	}

	public System.Int32? GetExpectedBytes()
	{
		return this.expectedBytes;
	}

	public void SetExpectedBytes(System.Int32? value)
	{
		this.expectedBytes = value;
	}

	protected override System.String GetCommand()
	{
		// Byte.MaxValue / 2 is 127 by integer division, so payloads longer than 127 bytes are
		// rejected.
		this.ValidateResponse(this.GetPayload().Length <= (Byte.MaxValue / 2), StringTable.GetString(1270957219));

		this.request = this.GetPayload().ToHexString(false);

		// For example, payload {0x22, 0xF1, 0x90} with expected bytes 5 produces the payload's hex
		// text followed by the decimal "5".
		if (this.GetExpectedBytes().HasValue)
			this.request += this.GetExpectedBytes().Value.ToString();

		return this.request;
	}

	protected override void HandleResponse(String[] rawResponse)
	{
		this.ValidateResponse(rawResponse.Length != 0, StringTable.GetString(1270957410) + this.request);

		// A single line starting with "1:" anywhere in the reply switches to reassembly.
		if (rawResponse.Any(n => n.StartsWith("1:")))
		{
			List <String> fragments = null;
			// The first line is parsed as hex, so "014" means 20 bytes. Text that is not hex
			// throws FormatException.
			Int32         byteCount = Int32.Parse(rawResponse[0], System.Globalization.NumberStyles.HexNumber);
			fragments = rawResponse.Skip(1).ToList();

			var fullResponseData = new List<Byte>(byteCount);
			Int32 bytesLeft = byteCount;

			// The index wraps back to 0 after 15, matching indexes that repeat on long replies.
			// The loop stops once every byte is collected or no fragments remain.
			for (Int32 lineIndex = 0; bytesLeft > 0 && fragments.Count > 0; lineIndex = (lineIndex + 1) % 16)
			{
				String line = lineIndex.ToString(StringTable.GetString(1270957364)) + StringTable.GetString(1270959187);

				// Fragments are found by prefix rather than position, so out-of-order lines still
				// fit. Removing each match lets a repeated index after wrap-around find the later
				// fragment.
				int fragmentIndex = fragments.FindIndex(f => f.StartsWith(line));

				if (fragmentIndex == -1)
					throw new ELM327Exception(StringTable.GetString(1270957355), (String)null);

				String fragment = fragments[fragmentIndex];
				fragments.RemoveAt(fragmentIndex);

				// Take(bytesLeft) drops the padding on the last fragment. For example, with 20
				// bytes and 7 per line, the third line supplies only 6.
				var bytes = fragment
					.Remove(0, line.Length)
					.ToByteArrayHex()
					.Take(bytesLeft);

				fullResponseData.AddRange(bytes);
				bytesLeft -= bytes.Count();
			}

			// A shortfall or any leftover fragment fails, and the message reports the expected and
			// gathered counts.
			this.ValidateResponse(bytesLeft == 0 && fragments.Count == 0,
				String.Format(StringTable.GetString(1270957526), byteCount, fullResponseData.Count));

			this.SetResponses(new Byte[][] { fullResponseData.ToArray() });
		}
		else
		{
			// Without indexed lines, each reply line converts to its own byte array.
			this.SetResponses(rawResponse.Select(row => row.ToByteArrayHex()).ToArray());
		}
	}
	#endregion
}//ResponseReader
