using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Infrastructure.Patterns;

/// <summary>
/// How an ElmCommandBase retries: which failures count as transient (any of the added filters;
/// ElmTransientFilter when none is added), how many more attempts and the pause between them.
/// </summary>
internal sealed class RetryPolicy
{
    private readonly List<ITransientExceptionFilter> filters = new List<ITransientExceptionFilter>();
    private int retryCount = 2;
    private int retryDelay;

    public void AddTransientFilter(ITransientExceptionFilter filter)
    {
        filters.Add(filter);
    }

    public void SetRetryCount(int count)
    {
        retryCount = count;
    }

    public void SetRetryDelay(int milliseconds)
    {
        retryDelay = milliseconds;
    }

    public ITransientExceptionFilter GetTransientFilter()
    {
        return filters.Count == 0 ? new ElmTransientFilter() : new AnyFilter(filters.ToArray());
    }

    public int GetMaxRetries()
    {
        return retryCount;
    }

    public int GetDelay()
    {
        return retryDelay;
    }

    private sealed class AnyFilter : ITransientExceptionFilter
    {
        private readonly ITransientExceptionFilter[] filters;

        public AnyFilter(ITransientExceptionFilter[] filters)
        {
            this.filters = filters;
        }

        public bool IsTransient(Exception exception)
        {
            return filters.Any(filter => filter.IsTransient(exception));
        }
    }
}
