using System.Globalization;
using System.Text.RegularExpressions;

namespace LorreVex.Report.Domain.Type;

/// <summary>
/// Reads and writes the fixed-length number lists that the geometric types are written as: numbers
/// separated by commas, spaces, semicolons or brackets on reading, by commas alone on writing.
/// </summary>
internal static class Numbers
{
    private static readonly Regex Separators = new Regex(@"[\s,;()\[\]]+");

    public static double[] Parse(string text, int count, string typeName)
    {
        var values = Separators.Split(text).Where(x => x.Length > 0)
            .Select(x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        return Check(values, count, typeName);
    }

    public static double[] Check(IEnumerable<double> values, int count, string typeName)
    {
        var array = values.ToArray();
        if (array.Length != count)
        {
            throw new FormatException($"{typeName} needs {count} numbers, not {array.Length}.");
        }

        return array;
    }

    public static string Format(IEnumerable<double> values)
    {
        return string.Join(",", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
    }
}
