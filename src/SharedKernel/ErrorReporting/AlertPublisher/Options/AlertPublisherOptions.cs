/*
 * Holds the alert publishing settings: the sinks the worker sends every alert to, the enricher
 * types created for each alert, and the capacity of the bounded alert queue.
 */
using System;
using System.Collections.Generic;
using Torvovex.SharedKernel.ErrorReporting.AlertSink;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertPublisherOptions
{
    public List<IAlertSink> Sinks { get; set; } = new();
    public List<Type> ContextEnrichers { get; set; } = [];
    public int PublishingQueueSize { get; set; } = 1000;
    public double PublishingQueueBackpressureThreshold { get; set; } = 75;
}
