/*
 * Runs FluentValidation over an MVC action's arguments before the action executes and copies any
 * failures into ModelState. Each non-null, non-simple argument is validated concurrently, using a
 * validator resolved from the service provider, and all failures are flattened into one array. The
 * action is invoked in every branch, so the filter only records errors and code later in the
 * pipeline has to inspect ModelState to react.
 */
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torvovex.SharedKernel.ActionFilters
{
    public class AsyncFluentValidationFilter : IAsyncActionFilter
    {
        private readonly IServiceProvider _serviceProvider;

        public AsyncFluentValidationFilter(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (!context.ActionArguments.Any())
            {
                await next();
                return;
            }

            var failures = await ValidateArgumentsAsync(context.ActionArguments.Values);

            if (!failures.Any())
            {
                await next();
                return;
            }

            foreach (var failure in failures)
            {
                // PropertyName is used as the ModelState key as is, without the action parameter's
                // name as a prefix.
                context.ModelState.AddModelError(failure.PropertyName, failure.ErrorMessage);
            }

            await next();
        }

        private async Task<FluentValidation.Results.ValidationFailure[]> ValidateArgumentsAsync(IEnumerable<object> arguments)
        {
            var results = await Task.WhenAll(arguments.Select(ValidateAsync));
            return results.SelectMany(r => r).ToArray();
        }

        private async Task<IEnumerable<FluentValidation.Results.ValidationFailure>> ValidateAsync(object model)
        {
            // Simple values have no validator to look up. Structs such as DateTime or Guid are not
            // in the list, so they reach the lookup and produce no failures unless a validator is
            // registered for them.
            if (model == null || IsNonComplexType(model)) return Array.Empty<FluentValidation.Results.ValidationFailure>();

            var validator = GetValidator(model.GetType());

            if (validator == null) return Array.Empty<FluentValidation.Results.ValidationFailure>();

            var context = new ValidationContext<object>(model);
            var result = await validator.ValidateAsync(context);
            return result.Errors ?? Enumerable.Empty<FluentValidation.Results.ValidationFailure>();
        }

        private static bool IsNonComplexType(object model)
        {
            var type = model.GetType();
            type = Nullable.GetUnderlyingType(type) ?? type;

            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        private IValidator GetValidator(Type type)
        {
            // The lookup is keyed on the argument's runtime type, so an argument declared as a
            // base type is validated with the validator for its actual class.
            var validatorType = typeof(IValidator<>).MakeGenericType(type);
            return _serviceProvider.GetService(validatorType) as IValidator;
        }
    }
}
