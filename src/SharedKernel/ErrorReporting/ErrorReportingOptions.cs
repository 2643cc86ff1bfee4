/*
 * Holds error-reporting filters: exception types, and predicates over an exception and its
 * HttpContext.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Torvovex.SharedKernel.ErrorReporting;

public class ErrorReportingOptions
{
    public List<Type> ExceptionTypeFilters { get; set; } = new();
    public List<Func<Exception, HttpContext, bool>> ExceptionFilters { get; set; } = new();
}
