using Microsoft.AspNetCore.Mvc;
using Torvovex.SharedKernel.ErrorReporting;

namespace ErrorReportingExample.Controllers;

[ApiController]
[Route("bookings")]
public class BookingsController : ControllerBase
{
    private readonly IAlertPublisherService _alertPublisher;
    private readonly ILogger<BookingsController> _logger;

    public BookingsController(IAlertPublisherService alertPublisher, ILogger<BookingsController> logger)
    {
        _alertPublisher = alertPublisher;
        _logger = logger;
    }

    // An invalid booking answers 400 with the validator's messages; a valid one fails, and the
    // exception that escapes the pipeline raises a Sev2 alert.
    [HttpPost]
    public IActionResult Create(Booking booking)
    {
        if (!ModelState.IsValid)
            return ValidationProblem(ModelState);

        throw new InvalidOperationException($"No seats left on flight {booking.Flight}");
    }

    // Takes longer than the 1000 ms threshold: a Sev3 slow-request alert and a timing log line.
    [HttpGet("search")]
    public async Task<IActionResult> Search(string from, string to)
    {
        using (_logger.LogTiming("Searching fares from {From} to {To}", from, to))
        {
            await Task.Delay(1500);
        }

        return Ok(Array.Empty<Booking>());
    }

    // Raises a Sev3 alert with a description and extra context.
    [HttpPost("{id}/refund")]
    public IActionResult Refund(int id)
    {
        _alertPublisher.RaiseSev3Alert("Refund needs a manual check", new Dictionary<string, object>
        {
            { "BookingId", id }
        });

        return Accepted();
    }
}
