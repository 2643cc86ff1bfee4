/*
 * Turns alert content into indented JSON for SNS message bodies.
 */
using Torvovex.SharedKernel.ErrorReporting.Serialization.Json;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public class AwsSnsSerializer : IAwsSnsSerializer
    {
        private readonly JsonSerializerOptions _options;

        /// <summary>
        /// The default options skip any property of type CancellationToken, write enums as names,
        /// and register IgnoreSerializationErrorJsonConverter for ActionArguments.
        /// </summary>
        public AwsSnsSerializer()
        {
            var typeBasedPropertyIgnorer = new IgnorePropertiesWithType(typeof(CancellationToken));
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver
                {
                    Modifiers = { typeBasedPropertyIgnorer.ModifyTypeInfo }
                }
            };

            _options.Converters.Add(new JsonStringEnumConverter());
            _options.Converters.Add(new IgnoreSerializationErrorJsonConverter<ActionArguments>());
        }

        /// <summary>
        /// Caller-supplied options are used as given, without any of the defaults above. A null
        /// argument throws ArgumentNullException.
        /// </summary>
        public AwsSnsSerializer(JsonSerializerOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Serializes with the compile-time type T. When T is object, System.Text.Json uses the
        /// value's runtime type.
        /// </summary>
        public string Serialize<T>(T obj) => JsonSerializer.Serialize(obj, _options);
    }
}
