/*
 * Per-request holder for the action name and arguments, written and read through the HttpContext
 * extension methods.
 */
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.Features;

public class HttpRequestActionArgumentsFeature : IHttpRequestActionArgumentsFeature
{
    public string ActionName { get; set; } = null;
    public IReadOnlyDictionary<string, object> ActionArguments { get; set; } = null;
}
