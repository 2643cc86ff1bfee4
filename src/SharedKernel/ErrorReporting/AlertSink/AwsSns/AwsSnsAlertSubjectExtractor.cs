/*
 * Builds an alert subject of the form "[Severity][ApplicationName] METHOD path description" from
 * the alert and from the ApplicationName and Request entries of its context.
 */
using System;
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public class AwsSnsAlertSubjectExtractor : IAwsSnsAlertSubjectExtractor
    {
        public string GetSubject(Alert alert)
        {
            // A non-empty description is used first. Otherwise the exception message is used, and
            // if neither exists the final Trim removes the trailing space.
            var description = !string.IsNullOrEmpty(alert.Description) ? alert.Description : alert.Exception?.Message;
            var requestSignature = GetRequestSignature(alert);
            var httpSignatureSection = requestSignature?.Length > 0 ? " " + requestSignature : "";

            // For example, Sev2 with ApplicationName "Orders", Request Method "get" and Path
            // "/api/x", and description "Boom" gives "[Sev2][Orders] GET /api/x Boom". With no
            // application name the brackets stay empty, as "[Sev2][]".
            return $"[{alert.Severity}][{GetApplicationName(alert)}]{httpSignatureSection} {description}".Trim();
        }

        internal string GetRequestSignature(Alert alert)
        {
            if (alert.Context == null || !alert.Context.TryGetValue("Request", out var requestObj))
            {
                return null;
            }

            // Only a Dictionary<string, object> is read. Any other request shape gives no
            // signature.
            if (requestObj is not Dictionary<string, object> requestDict)
            {
                return null;
            }

            var path = requestDict.TryGetValue("Path", out var pathObj) ? pathObj as string : null;
            var method = requestDict.TryGetValue("Method", out var methodObj) ? methodObj as string : null;

            // unlikely, but testing nulls anyway
            var requestSignature = method?.ToUpperInvariant() + " " + path;

            // With both values missing the concatenation is a single space, so null is returned.
            // With only a path, " /api/x" trims to "/api/x".
            return string.IsNullOrWhiteSpace(requestSignature) ? null : requestSignature.Trim();
        }

        internal string GetApplicationName(Alert alert)
        {
            if (alert.Context != null &&
                alert.Context.TryGetValue("ApplicationName", out var appNameObj) &&
                appNameObj is string appName)
            {
                return appName;
            }

            return "";
        }
    }
}
