/*
 * Builds an "Exception" item from the alert's exception and up to five levels of its inner
 * exceptions. With a null alert or exception the item is still yielded, with null fields and an
 * empty inner list.
 */
using System;
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

public class ExceptionBasedContextEnricher : IAlertContextEnricher
{
    
    public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
    {
        var ex = alert?.Exception;
        
        yield return new AlertContextItem("Exception", new Dictionary<string, object>
        {
            { "Message", ex?.Message},
            { "ExceptionType", ex?.GetType().ToString()},
            { "UtcDateTime", DateTime.UtcNow},
            { "StackTrace", ex?.StackTrace},
            { "ExceptionSource", ex?.Source},
            { "InnerExceptions", BuildInnerExceptionContext(ex)}
        });
    }
    
    
    private object BuildInnerExceptionContext(Exception ex)
    {
        var current = ex?.InnerException;
        var innerExceptions = new List<object>();

        // Walks the InnerException chain at most five deep, so a chain of seven nested exceptions
        // reports only the first five. Each UtcDateTime is the time of enrichment, not the time of
        // the throw.
        for (var i = 0; i < 5; i++)
        {
            if (current is null)
            {
                break;
            }
            innerExceptions.Add(new
            {
                Message = current.Message,
                ExceptionType = current.GetType().ToString(),
                UtcDateTime = DateTime.UtcNow
            });
            
            current = current.InnerException;
        }
        
        return innerExceptions;
    }
}
