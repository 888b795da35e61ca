namespace LorreVex.Report.Domain.Type;

/// <summary>
/// A point in model space, written as "x,y,z".
/// </summary>
public class Point3D
{
    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public Point3D(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static Point3D? Parse(string? text)
    {
        return text == null ? null : FromValues(Numbers.Parse(text, 3, nameof(Point3D)));
    }

    /// <summary>
    /// Takes the list [x, y, z]; null gives null.
    /// </summary>
    public static Point3D? ParseFromList(List<double>? values)
    {
        return values == null ? null : FromValues(Numbers.Check(values, 3, nameof(Point3D)));
    }

    public List<double> ToList() => new List<double> { X, Y, Z };

    public override string ToString() => Numbers.Format(ToList());

    private static Point3D FromValues(double[] v) => new Point3D(v[0], v[1], v[2]);
}
