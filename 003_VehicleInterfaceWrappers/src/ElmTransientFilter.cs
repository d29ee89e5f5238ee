/*
 * Classifies every ELM327Exception, including derived types, as transient and all other exceptions
 * as not transient.
 */
using System;
using MidaRo.Infrastructure.Patterns;
using MidaRo.VehicleInterfaceWrappers.ELM327;

internal sealed class ElmTransientFilter
    : ITransientExceptionFilter
{
    public bool IsTransient(Exception exception)
    {
        return exception is ELM327Exception;
    }
}
