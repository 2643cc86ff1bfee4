/*
 * Write-only converter that serializes a value and, if any exception occurs, writes a marker
 * object carrying the error message instead, so one failing value does not fail the whole output.
 * Reading always throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torvovex.SharedKernel.ErrorReporting.Serialization.Json;

public class IgnoreSerializationErrorJsonConverter<T> : JsonConverter<T> where T : class
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => 
        throw new NotSupportedException("Deserialization is not supported.");

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        try
        {
            // Uses a copy of the options without this converter, since serializing T with it still
            // registered would call Write again and recurse.
            var suitableOptions = CreateSerdeOptions(options);
            var serializedValue = JsonSerializer.Serialize(value, suitableOptions);
            // Serializing to a string first means a failure part way through leaves the writer
            // untouched, so the fallback object can be written cleanly.
            writer.WriteRawValue(serializedValue);
        }
        catch (Exception ex)
        {
            writer.WriteStartObject();
            writer.WriteString("$__SERDE_ERROR", 
                "Object serialization failed and a safeguard was tripped. Content of this object does not represent the original object. $__SERDE_DETAILS contains additional information.");
            writer.WriteString("$__SERDE_DETAILS", ex.Message);
            writer.WriteEndObject();
        }
    }

    private static JsonSerializerOptions CreateSerdeOptions(JsonSerializerOptions options)
    {
        var suitableOptions = new JsonSerializerOptions(options);

        // Removes every closed form of this converter, for any T, not only the current one.
        var converters = suitableOptions.Converters
            .Where(x => x.GetType().IsGenericType && 
                        x.GetType().GetGenericTypeDefinition() == typeof(IgnoreSerializationErrorJsonConverter<>))
            .ToList();

        foreach (var item in converters)
            suitableOptions.Converters.Remove(item);

        return suitableOptions;
    }
}
