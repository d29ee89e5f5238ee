namespace MidaRo.Infrastructure;

/// <summary>
/// Receives progress and diagnostic messages from long-running operations.
/// </summary>
public interface ILogger
{
    void Log(string message);
}
