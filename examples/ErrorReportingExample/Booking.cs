/*
 * Defines a flight booking and its FluentValidation rules, which check that a flight is given and
 * the passenger count is in range.
 */
using FluentValidation;

namespace ErrorReportingExample;

public class Booking
{
    public string Flight { get; set; }
    public int Passengers { get; set; }
}

public class BookingValidator : AbstractValidator<Booking>
{
    public BookingValidator()
    {
        RuleFor(x => x.Flight).NotEmpty().WithMessage("Flight is required.");
        // Both bounds are inclusive: 0 and 10 fail, while 1 and 9 pass.
        RuleFor(x => x.Passengers).InclusiveBetween(1, 9).WithMessage("Passengers must be between 1 and 9.");
    }
}
