/*
 * Contract for producing extra context items to attach to an alert.
 */
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher
{
    public interface IAlertContextEnricher
    {
        IEnumerable<AlertContextItem> EnrichContext(Alert alert);
    }
}
