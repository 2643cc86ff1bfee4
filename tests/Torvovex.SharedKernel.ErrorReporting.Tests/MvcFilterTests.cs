/*
 * Tests two MVC filters on a small controller. ErrorReportingFilter raises a Sev2 alert for an
 * exception thrown by an action unless the exception's type is filtered.
 * AsyncFluentValidationFilter runs the registered FluentValidation validator for an action
 * argument and writes its failures into ModelState. StartAsync registers the test's services
 * first, then adds controllers with the given MVC options and this assembly as an application
 * part.
 */
using System;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Torvovex.SharedKernel.ActionFilters;
using Torvovex.SharedKernel.ErrorReporting.Filters;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

public class SearchRequest
{
    public string From { get; set; }
}

public class SearchRequestValidator : AbstractValidator<SearchRequest>
{
    /// <summary>
    /// An empty or missing From fails with this message, which the test expects to find in the 400
    /// response body.
    /// </summary>
    public SearchRequestValidator() => RuleFor(x => x.From).NotEmpty().WithMessage("From is required.");
}

public class FaresController : ControllerBase
{
    [HttpPost("fares/search")]
    public IActionResult Search([FromBody] SearchRequest request) => ModelState.IsValid ? Ok() : BadRequest(ModelState);

    [HttpGet("fares/{id}")]
    public IActionResult Get(string id) =>
        throw (id == "x" ? new ArgumentException("Bad fare id") : new InvalidOperationException("Fare store is down"));
}

public class MvcFilterTests
{
    private static Task<(IHost Host, RecordingSink Sink)> StartAsync(
        Action<MvcOptions> mvc, Action<IServiceCollection> services) =>
        TestHosts.StartAsync(
            s =>
            {
                services(s);
                s.AddControllers(mvc).AddApplicationPart(typeof(FaresController).Assembly);
            },
            app => app.UseRouting().UseEndpoints(e => e.MapControllers()));

    [Fact]
    public async Task ActionExceptionRaisesSev2AlertUnlessItsTypeIsFiltered()
    {
        var (host, sink) = await StartAsync(o => o.Filters.Add<ErrorReportingFilter>(),
            s => s.AddErrorReporting(o => o.ExceptionTypeFilters.Add(typeof(ArgumentException))));
        using var _ = host;
        var client = host.GetTestClient();

        // The filtered exception is thrown first, so if it had raised an alert, NextAsync would
        // return that alert instead of the "Fare store is down" one.
        await Assert.ThrowsAsync<ArgumentException>(() => client.GetAsync("/fares/x"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetAsync("/fares/7"));

        var alert = await sink.NextAsync();
        Assert.Equal(AlertSeverity.Sev2, alert.Severity);
        Assert.Equal("Fare store is down", alert.Exception.Message);
    }

    [Fact]
    public async Task FailedValidationGoesIntoModelState()
    {
        // The validator is registered under IValidator<SearchRequest>, which is how the filter is
        // expected to find it for the SearchRequest argument; this test raises no alerts, so the
        // sink is discarded.
        var (host, _) = await StartAsync(o => o.Filters.Add<AsyncFluentValidationFilter>(),
            s => s.AddScoped<IValidator<SearchRequest>, SearchRequestValidator>());
        using var __ = host;
        var client = host.GetTestClient();

        var invalid = await client.PostAsJsonAsync("/fares/search", new SearchRequest());
        var valid = await client.PostAsJsonAsync("/fares/search", new SearchRequest { From = "LHR" });

        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Contains("From is required.", await invalid.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, valid.StatusCode);
    }
}
