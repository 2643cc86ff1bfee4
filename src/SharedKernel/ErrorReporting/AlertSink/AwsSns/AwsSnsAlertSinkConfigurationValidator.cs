/*
 * Checks an SNS sink configuration: both credentials must be non-empty, Region must be a defined
 * enum member, TopicArns must be non-null with at least one entry, and Serializer must be set.
 */
using FluentValidation;
using Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public class AwsSnsAlertSinkConfigurationValidator : AbstractValidator<AwsSnsAlertSinkConfiguration>
    {
        public AwsSnsAlertSinkConfigurationValidator()
        {
            RuleFor(x => x.AccessKey)
                .NotEmpty()
                .WithMessage("AccessKey is required.");
            RuleFor(x => x.SecretAccessKey)
                .NotEmpty()
                .WithMessage("SecretAccessKey is required.");
            RuleFor(x => x.Region)
                .IsInEnum()
                .WithMessage("Region must be a valid AWS region enum value.");
            // One entry is enough to pass, but every severity the sink actually sends needs its
            // own entry for the topic lookup.
            RuleFor(x => x.TopicArns)
                .NotEmpty()
                .WithMessage("TopicArns dictionary must be provided.");
            RuleFor(x => x.Serializer)
                .NotNull()
                .WithMessage("Serializer must be provided.");
        }
    }
}
