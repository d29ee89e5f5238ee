using System;
using System.Threading;

namespace MidaRo.Infrastructure.Patterns;

public static class Retry
{
    /// <summary>
    /// Runs the action; when it throws an exception the filter calls transient, it waits
    /// delayMilliseconds and runs it again, at most maxRetries more times. Any other exception, or
    /// the last transient one, is rethrown unchanged.
    /// </summary>
    public static void Do(Action action, ITransientExceptionFilter filter, int maxRetries, int delayMilliseconds)
    {
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception exception) when (attempt < maxRetries && filter != null && filter.IsTransient(exception))
            {
                if (delayMilliseconds > 0)
                    Thread.Sleep(delayMilliseconds);
            }
        }
    }
}
