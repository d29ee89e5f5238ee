using System;

namespace MidaRo.Infrastructure.Patterns;

/// <summary>
/// Decides whether a failure is worth another attempt.
/// </summary>
public interface ITransientExceptionFilter
{
    bool IsTransient(Exception exception);
}
