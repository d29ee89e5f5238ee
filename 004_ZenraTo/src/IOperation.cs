using System;
using ZenraTo.Commands;

namespace ZenraTo
{
	/// <summary>
	/// Names the operations that a user can run.
	/// </summary>
	public enum DeviceOperation
	{
		None,
		Connect,
		Disconnect,
		StartUserFw,
		UpdateDeviceInfo,
		InitializeDevice,
		InvalidateInit,
		Unlock,
		Lock,
		EnableFeature,
		GetFeatures,
		GetVersionHistory,
		UploadFirmware,
		EraseFirmware
	}

	public interface IOperation
	{
		/// <summary>
		/// Raised when operation progress changes.
		/// </summary>
		event EventHandler<OperationProgressUpdateEventArgs> ProgressUpdate;

		/// <summary>
		/// Tells whether Run is still in progress.
		/// </summary>
		bool IsActive { get; }

		/// <summary>
		/// Specifies the time to wait for a response once a command is sent
		/// </summary>
		int MinRxTimeout { get; set; }

		/// <summary>
		/// Specifies the number of times a command will be re-transmitted because of Tx errors
		/// </summary>
		int MaxTxRetries { get; set; }

		/// <summary>
		/// Specifies the number of times a command will be re-transmitted because of Rx errors
		/// </summary>
		int MaxRxRetries { get; set; }

		void Run();

		/// <summary>
		/// Stops an operation that is running.
		/// </summary>
		void Abort();
	}
}
