/*
 * Settings for the performance middleware: a threshold that defaults to 25000 ms and predicates
 * that must all return true for an alert to be raised.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Torvovex.SharedKernel.ErrorReporting;

public class PerformanceProblemReportingOptions
{
    public long RequestTresholdInMilliseconds { get; set; } = 25000;

    public List<Func<TimeSpan, HttpContext, bool>> PerformanceFilters { get; set; } = new();
}
