namespace LorreVex.Report.Domain.Type;

/// <summary>
/// The placement of an instance in model space: a 4x4 transformation matrix written row by row as
/// sixteen numbers.
/// </summary>
public class InstanceMatrix
{
    private readonly double[] _values;

    public InstanceMatrix(IEnumerable<double> values)
    {
        _values = Numbers.Check(values, 16, nameof(InstanceMatrix));
    }

    /// <summary>
    /// Null gives null; any other text must hold sixteen numbers.
    /// </summary>
    public static InstanceMatrix? Parse(string? text)
    {
        return text == null ? null : new InstanceMatrix(Numbers.Parse(text, 16, nameof(InstanceMatrix)));
    }

    public override string ToString() => Numbers.Format(_values);
}
