/*
 * JSON type-info modifier that removes object properties whose declared type exactly matches one
 * of the given types. Non-object kinds have no properties and are left alone.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization.Metadata;

namespace Torvovex.SharedKernel.ErrorReporting.Serialization.Json;

public class IgnorePropertiesWithType
{
    private readonly Type[] _ignoredTypes;

    public IgnorePropertiesWithType(params Type[] ignoredTypes) => 
        _ignoredTypes = ignoredTypes;

    public void ModifyTypeInfo(JsonTypeInfo ti)
    {
        if (ti.Kind != JsonTypeInfoKind.Object) return;
        
        // The matches are copied to a list first so the Properties collection is not changed while
        // it is being enumerated.
        var properties = ti.Properties
            .Where(p => _ignoredTypes.Contains(p.PropertyType))
            .ToList();
        
        foreach (var property in properties)
        {
            ti.Properties.Remove(property);
        }
    }
}
