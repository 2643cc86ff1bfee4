/*
 * Reports an elapsed time for an HTTP request through a method call.
 */
using System;

namespace Torvovex.SharedKernel.ErrorReporting.Features
{
    public interface IHttpRequestExecutionTimeFeature
    {
        TimeSpan GetElapsed();
    }
}
