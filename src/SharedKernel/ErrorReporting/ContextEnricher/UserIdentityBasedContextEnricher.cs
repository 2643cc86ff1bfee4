/*
 * Adds the current HTTP user's identity claims to an alert's context as a single "User" item. Five
 * standard claim types are read, missing ones are dropped, and the claims namespace is cut from
 * each key.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher
{
    public class UserIdentityBasedContextEnricher : IAlertContextEnricher
    {
        private const string ClaimTypeNamespace = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/";

        private IHttpContextAccessor httpContextAccessor;
        public UserIdentityBasedContextEnricher(IHttpContextAccessor httpContextAccessor = null)
            => this.httpContextAccessor = httpContextAccessor;

        /// <summary>
        /// This is an iterator, so the HTTP context is read only when the result is enumerated, not
        /// when the method is called.
        /// </summary>
        public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
        {
            var user = httpContextAccessor?.HttpContext?.User;
            var userContextInfo = new[]
            {
                new KeyValuePair<string, Claim>(ClaimTypes.Name, user?.FindFirst(ClaimTypes.Name)),
                new KeyValuePair<string, Claim>(ClaimTypes.NameIdentifier, user?.FindFirst(ClaimTypes.NameIdentifier)),
                new KeyValuePair<string, Claim>(ClaimTypes.Email, user?.FindFirst(ClaimTypes.Email)),
                new KeyValuePair<string, Claim>(ClaimTypes.Country, user?.FindFirst(ClaimTypes.Country)),
                new KeyValuePair<string, Claim>(ClaimTypes.MobilePhone, user?.FindFirst(ClaimTypes.MobilePhone))
            };

            // Only the first claim of each type is kept. Keys lose the namespace prefix, so
            // ClaimTypes.Email becomes "emailaddress" and ClaimTypes.Name becomes "name".
            var notNullClaims = userContextInfo
                .Where(c => c.Value != null)
                .ToDictionary(
                    c => c.Key.StartsWith(ClaimTypeNamespace) ? c.Key.Substring(ClaimTypeNamespace.Length) : c.Key,
                    c => c.Value?.Value);

            // No accessor, no request, no user, or none of the five claims all end here with an
            // empty sequence.
            if (notNullClaims != null && notNullClaims.Count == 0)
            {
                yield break;
            }

            yield return new AlertContextItem("User", notNullClaims);
        }
    }
}
