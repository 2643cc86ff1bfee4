/*
 * Adds the current request's action name and arguments to an alert as one "Action" context item.
 * The values come through the HttpContext extension methods, which read the feature that the
 * enrichment filter fills in before the action runs.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

public class ActionInformationContextEnricher : IAlertContextEnricher
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public ActionInformationContextEnricher(IHttpContextAccessor httpContextAccessor) => 
        _httpContextAccessor = httpContextAccessor;
    
    public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
    {
        var httpContext = _httpContextAccessor?.HttpContext;

        // Outside a request there is no context, so the enricher yields nothing.
        if (httpContext is null)
            yield break;
        
        string actionName = httpContext.GetActionName();
        var actionArguments = httpContext.GetActionArguments();

        // The item is skipped only when neither value was recorded; a name with no arguments still
        // yields an empty ActionArguments.
        if (actionArguments is null && actionName is null)
            yield break;
        
        yield return new AlertContextItem("Action", new Dictionary<string, object>()
        {
            {"Name", actionName},
            {"Arguments", actionArguments is not null ? new ActionArguments(actionArguments) : new ActionArguments()}
        });
    }
}

internal class ActionArguments : Dictionary<string, object>
{
    public ActionArguments()
    { }
    
    public ActionArguments(IReadOnlyDictionary<string, object> dictionary) : base(dictionary)
    { }
}
