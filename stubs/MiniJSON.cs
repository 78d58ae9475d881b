// A small replacement for MiniJSON that hands the parsing on to System.Text.Json and gives
// objects and arrays as the IDictionary and IList that the scripts read.
using System.Collections;
using System.Linq;
using System.Text.Json;

public static class MiniJSON
{
    /// <summary>Objects become Hashtables, arrays ArrayLists, numbers doubles; bad JSON gives null.</summary>
    public static object jsonDecode(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            return Convert(document.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static object Convert(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var table = new Hashtable();
                foreach (var property in element.EnumerateObject())
                {
                    table[property.Name] = Convert(property.Value);
                }
                return table;
            case JsonValueKind.Array:
                return new ArrayList(element.EnumerateArray().Select(Convert).ToArray());
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDouble();
            case JsonValueKind.True:
            case JsonValueKind.False:
                return element.GetBoolean();
            default:
                return null;
        }
    }
}
