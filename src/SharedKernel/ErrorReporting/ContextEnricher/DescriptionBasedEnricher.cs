/*
 * Yields one "Description" item holding the alert's description, or null when the alert itself is
 * null.
 */
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

public class DescriptionBasedEnricher : IAlertContextEnricher
{
    public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
    {
        yield return new AlertContextItem("Description", alert?.Description);
    }
}
