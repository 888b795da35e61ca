using System.Text.Json;

namespace LorreVex.Share.Utils;

/// <summary>
/// Lists kept in one text column, written as a JSON array.
/// </summary>
public static class SerializeFuncs
{
    public static string StringFrom<T>(IEnumerable<T> values)
    {
        return JsonSerializer.Serialize(values);
    }

    public static List<string> StringArrayFrom(string text)
    {
        return JsonSerializer.Deserialize<List<string>>(text);
    }

    public static List<double> DoubleArrayFrom(string text)
    {
        return JsonSerializer.Deserialize<List<double>>(text);
    }
}
