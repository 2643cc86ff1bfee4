using System;
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting;

/// <summary>
/// Represents an alert with severity, description, additional context, and optional exception details.
/// </summary>
public record Alert
{
    /// <summary>
    /// The severity level of the alert.
    /// </summary>
    public AlertSeverity Severity { get; init; }

    /// <summary>
    /// A human-readable description of the alert.
    /// </summary>
    public string Description { get; init; }

    /// <summary>
    /// Additional context information for the alert.
    /// </summary>
    public IReadOnlyDictionary<string, object> Context { get; init; }

    /// <summary>
    /// The exception associated with the alert, if any.
    /// </summary>
    public Exception Exception { get; init; }
}

/// <summary>
/// Represents a single item of context information for an alert.
/// </summary>
/// <param name="ContextKey">The key or name of the context information.</param>
/// <param name="Value">The value of the context information.</param>
public record AlertContextItem(string ContextKey, object Value);
