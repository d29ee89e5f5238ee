/*
 * Treats only an ELM327Exception whose InternalCode is "?" as transient; every other exception
 * counts as permanent for the retry loop.
 */
using System;
using MidaRo.Infrastructure.Patterns;
using MidaRo.VehicleInterfaceWrappers.ELM327;

internal sealed class ElmUnknownCommandFilter : ITransientExceptionFilter
{
    public bool IsTransient(Exception exception)
    {
        var elmException = exception as ELM327Exception;
        if (elmException != null)
            return elmException.InternalCode == "?";
        return false;
    }
}
