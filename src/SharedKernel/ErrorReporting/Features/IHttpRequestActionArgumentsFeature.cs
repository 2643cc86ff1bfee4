/*
 * Holds the executed action's name and its arguments, keyed by name, for one HTTP request.
 */
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.Features
{
    public interface IHttpRequestActionArgumentsFeature
    {
        string ActionName { get; set; }
        IReadOnlyDictionary<string, object> ActionArguments { get; set; }
    }
}
