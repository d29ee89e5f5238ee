/// <summary>
/// Contract for resettable connection status, with a connection check and untyped session data.
/// </summary>
internal interface IConnectionState
{
	void Reset();

	bool IsConnected();

	object GetSessionData();
}
