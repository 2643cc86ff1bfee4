/*
 * Checks the context that the default enrichers attach to an alert, first through one real request
 * and then by calling two enrichers directly. The request test starts a host through TestHosts
 * with ErrorReportingEnrichmentFilter added as a global MVC filter, so the action and its
 * arguments are recorded before RefundsController raises its alert. The recording sink then hands
 * back the alert once the background service has enriched and delivered it. The direct tests build
 * an HttpContextAccessor or an exception chain by hand and read the single context item that each
 * enricher yields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;
using Torvovex.SharedKernel.ErrorReporting.Filters;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

/// <summary>
/// Found through AddApplicationPart; its route carries the id that the test expects back among the
/// recorded action arguments.
/// </summary>
public class RefundsController : ControllerBase
{
    private readonly IAlertPublisherService _alertPublisher;

    public RefundsController(IAlertPublisherService alertPublisher) => _alertPublisher = alertPublisher;

    [HttpPost("bookings/{id}/refund")]
    public IActionResult Refund(int id)
    {
        // Passes its own Description entry in the context as well as a description argument; the
        // test expects the caller's entry, "from caller", to be the one that ends up under
        // Description.
        _alertPublisher.RaiseSev3Alert(new InvalidOperationException("Refund failed"), "Refund needs a manual check",
            new Dictionary<string, object> { { "Description", "from caller" } });
        return Ok();
    }
}

public class AlertContextTests
{
    [Fact]
    public async Task AlertCarriesRequestActionUserExceptionAndEnvironment()
    {
        var (host, sink) = await TestHosts.StartAsync(
            s => s.AddControllers(o => o.Filters.Add<ErrorReportingEnrichmentFilter>())
                .AddApplicationPart(typeof(RefundsController).Assembly),
            app => app.UseRouting().UseEndpoints(e => e.MapControllers()));
        using var _ = host;
        var request = new HttpRequestMessage(HttpMethod.Post, "/bookings/7/refund?reason=late");
        // The query string, a user id header and three headers that carry credentials let the test
        // check both what is copied into the Request context and what is left out.
        request.Headers.Add("X-User-ID", "42");
        request.Headers.Add("Authorization", "Bearer secret");
        request.Headers.Add("Cookie", "session=secret");
        request.Headers.Add("api-key", "secret");

        (await host.GetTestClient().SendAsync(request)).EnsureSuccessStatusCode();

        // NextAsync waits up to ten seconds for the alert to pass through the queue and the
        // background service; context values are nested typed dictionaries, so each level is cast
        // before it is read.
        var context = (await sink.NextAsync()).Context;
        var http = (Dictionary<string, object>)context["Request"];
        Assert.Equal("/bookings/7/refund", http["Path"]);
        Assert.Equal("POST", http["Method"]);
        Assert.Equal("late", ((Dictionary<string, string>)http["QueryParameters"])["reason"]);
        var headers = (Dictionary<string, string>)http["Headers"];
        Assert.Equal("42", headers["X-User-ID"]);
        // Authorization, Cookie and api-key must not be copied into the alert, while other headers
        // such as X-User-ID are kept.
        Assert.DoesNotContain(headers.Keys, key => key is "Authorization" or "Cookie" or "api-key");
        var action = (Dictionary<string, object>)context["Action"];
        Assert.Contains(nameof(RefundsController.Refund), (string)action["Name"]);
        // The route value is bound to the int parameter, so the recorded argument is the int 7,
        // not the string "7".
        Assert.Equal(7, ((IReadOnlyDictionary<string, object>)action["Arguments"])["id"]);
        // The request carries no identity claims, so the user id is expected to come from the
        // X-User-ID header.
        Assert.Equal("42", ((Dictionary<string, object>)context["User"])["Id"]);
        Assert.Equal("Refund failed", ((Dictionary<string, object>)context["Exception"])["Message"]);
        Assert.Equal(Environment.MachineName, context["MachineName"]);
        // HostBuilder uses Production as the environment name when none is configured, and this
        // check relies on that.
        Assert.Equal("Production", context["EnvironmentName"]);
        Assert.Equal("from caller", context["Description"]);
    }

    [Fact]
    public void UserComesFromTheIdentityClaims()
    {
        // The expected dictionary keys are the last path segment of each claim type URI, for
        // example "emailaddress" for ClaimTypes.Email.
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Email, "ann@example.com"), new Claim(ClaimTypes.NameIdentifier, "42")]);
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(identity) } };

        var item = Assert.Single(new UserIdentityBasedContextEnricher(accessor).EnrichContext(new Alert()));

        Assert.Equal("User", item.ContextKey);
        Assert.Equal(new Dictionary<string, string> { { "emailaddress", "ann@example.com" }, { "nameidentifier", "42" } }, item.Value);
    }

    [Fact]
    public void ExceptionKeepsAtMostFiveInnerExceptions()
    {
        Exception exception = new InvalidOperationException("innermost");
        // Six wrappers around the innermost exception make a chain of seven. The outermost one is
        // the alert's exception, which leaves six inner exceptions, and the enricher is expected
        // to keep only five of them.
        for (var i = 0; i < 6; i++)
            exception = new InvalidOperationException($"level {i}", exception);

        var item = Assert.Single(new ExceptionBasedContextEnricher().EnrichContext(new Alert { Exception = exception }));

        Assert.Equal(5, ((List<object>)((Dictionary<string, object>)item.Value)["InnerExceptions"]).Count);
    }
}
