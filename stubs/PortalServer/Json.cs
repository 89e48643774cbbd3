// Stand-in for the RenraTor Portal WebAPI: lenient helpers for reading JsonObject rows and request bodies.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PortalServer;

/// <summary>
/// Lenient readers for <see cref="JsonObject"/> fields: a number sent as a string (<c>"42"</c>) still
/// reads as a number, and a missing or mistyped field reads as null rather than throwing.
/// </summary>
public static class Json
{
    /// <summary>The field as a long (JSON number or numeric string), else null.</summary>
    public static long? GetLong(this JsonObject? obj, string field) => AsLong(obj?[field]);

    /// <summary>The field as an int (JSON number or numeric string), else null.</summary>
    public static int? GetInt(this JsonObject? obj, string field) => AsLong(obj?[field]) is { } v && v is >= int.MinValue and <= int.MaxValue ? (int)v : null;

    /// <summary>The field as a decimal (JSON number or numeric string), else null.</summary>
    public static decimal? GetDecimal(this JsonObject? obj, string field)
    {
        if (obj?[field] is not JsonValue value) return null;
        return value.GetValueKind() switch
        {
            JsonValueKind.Number => AsDecimal(value),
            JsonValueKind.String when decimal.TryParse(value.GetValue<string>(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) => d,
            _ => null,
        };
    }

    /// <summary>The field as a string (a number or bool is turned into its text), else null.</summary>
    public static string? GetString(this JsonObject? obj, string field)
    {
        if (obj?[field] is not JsonValue value) return null;
        return value.GetValueKind() switch
        {
            JsonValueKind.String => value.GetValue<string>(),
            JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => value.ToJsonString(),
            _ => null,
        };
    }

    /// <summary>The field as a bool (true/false, 1/0, "true"/"false"/"1"/"0"), else null.</summary>
    public static bool? GetBool(this JsonObject? obj, string field)
    {
        if (obj?[field] is not JsonValue value) return null;
        return value.GetValueKind() switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => AsLong(value) is { } n ? n != 0 : null,
            JsonValueKind.String => value.GetValue<string>().Trim().ToLowerInvariant() switch
            {
                "true" or "1" => true,
                "false" or "0" => false,
                _ => null,
            },
            _ => null,
        };
    }

    /// <summary>
    /// Loose equality used by <see cref="JsonCollection.FindBy"/>: numbers by value (a numeric string
    /// matches too), strings ignoring case, bools by value, null matches a missing or null field.
    /// </summary>
    public static bool ValueEquals(JsonNode? node, object? value)
    {
        if (value is JsonNode other) return JsonNode.DeepEquals(node, other);
        if (value is null) return node is null || node.GetValueKind() == JsonValueKind.Null;
        if (node is not JsonValue jv) return false;

        switch (value)
        {
            case string s:
                return jv.GetValueKind() switch
                {
                    JsonValueKind.String => string.Equals(jv.GetValue<string>(), s, StringComparison.OrdinalIgnoreCase),
                    JsonValueKind.Number => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && AsLong(jv) == n,
                    _ => false,
                };
            case bool b:
                return jv.GetValueKind() is JsonValueKind.True or JsonValueKind.False && jv.GetValue<bool>() == b;
            case byte or sbyte or short or ushort or int or uint or long:
                return AsLong(jv) == Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case float or double or decimal:
                return jv.GetValueKind() == JsonValueKind.Number && AsDecimal(jv) == Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            case Guid g:
                return jv.GetValueKind() == JsonValueKind.String && Guid.TryParse(jv.GetValue<string>(), out var pg) && pg == g;
            default:
                return JsonNode.DeepEquals(node, JsonSerializer.SerializeToNode(value));
        }
    }

    /// <summary>
    /// The request body as a JSON object whatever its content type; null when it is empty, not JSON or
    /// not an object. For routes that answer a bad body with their own error rather than the framework's
    /// bare 400/415 (a <c>JsonObject body</c> parameter is the usual way otherwise).
    /// </summary>
    public static async Task<JsonObject?> ReadBodyAsync(this HttpRequest request, CancellationToken ct = default)
    {
        try
        {
            return await JsonNode.ParseAsync(request.Body, cancellationToken: ct).ConfigureAwait(false) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static decimal? AsDecimal(JsonValue value)
    {
        // A JsonValue read from text holds a JsonElement; one built in code holds the CLR value it was made from.
        if (value.TryGetValue<JsonElement>(out var e)) return e.TryGetDecimal(out var ed) ? ed : null;
        if (value.TryGetValue<decimal>(out var m)) return m;
        if (value.TryGetValue<long>(out var l)) return l;
        if (value.TryGetValue<int>(out var i)) return i;
        if (value.TryGetValue<double>(out var d)) return (decimal)d;
        if (value.TryGetValue<float>(out var f)) return (decimal)f;
        return null;
    }

    private static long? AsLong(JsonNode? node)
    {
        if (node is not JsonValue value) return null;
        switch (value.GetValueKind())
        {
            case JsonValueKind.Number:
                if (value.TryGetValue<long>(out var l)) return l;
                return AsDecimal(value) is { } m && m == decimal.Truncate(m) && m is >= long.MinValue and <= long.MaxValue ? (long)m : null;
            case JsonValueKind.String:
                return long.TryParse(value.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var s) ? s : null;
            default:
                return null;
        }
    }
}
