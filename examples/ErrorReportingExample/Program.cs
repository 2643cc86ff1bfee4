/*
 * Builds a web API whose alert publisher sends to an AWS SNS sink read from the AwsSns
 * configuration section, then adds error reporting, slow-request reporting, filters and the
 * booking validator around the controllers.
 */
using ErrorReportingExample;
using FluentValidation;
using Torvovex.SharedKernel;
using Torvovex.SharedKernel.ActionFilters;
using Torvovex.SharedKernel.ErrorReporting;
using Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns;
using Torvovex.SharedKernel.ErrorReporting.Filters;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddHttpContextAccessor();
builder.Services.AddTorvovexAlertPublisher(b => b
    .AddAwsSnsSink(builder.Configuration.GetSection("AwsSns").Get<AwsSnsAlertSinkConfiguration>())
    .AddDefaultContextEnrichers());
builder.Services.AddTorvovexAlertPublisherBackgroundService();
builder.Services.AddErrorReporting(o => o.ExceptionTypeFilters.Add(typeof(OperationCanceledException)));
builder.Services.AddControllers(o =>
{
    o.Filters.Add<ErrorReportingEnrichmentFilter>();
    o.Filters.Add<AsyncFluentValidationFilter>();
});
// Scoped lifetime gives each request its own BookingValidator instance.
builder.Services.AddScoped<IValidator<Booking>, BookingValidator>();

var app = builder.Build();

app.UseTorvovexErrorReporting();
// The threshold is 1000 ms, so the Search action, which waits 1500 ms, goes over it.
app.UseTorvovexPerformanceProblemReporting(o => o.RequestTresholdInMilliseconds = 1000);
app.MapControllers();

app.Run();
