/*
 * Before the action runs, stores an immutable snapshot of its arguments and its display name in
 * the request features, so enrichers can still read them after an exception.
 */
using System.Collections.Immutable;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Torvovex.SharedKernel.ErrorReporting.Filters;

public class ErrorReportingEnrichmentFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.ActionArguments is not null)
            context.HttpContext.SetActionArguments(context.ActionArguments.ToImmutableDictionary());
        
        if (context.ActionDescriptor is not null)
            context.HttpContext.SetActionName(context.ActionDescriptor.DisplayName ?? "UNNAMED_ACTION");
    }
}
