namespace LorreVex.Report.Domain.Type;

/// <summary>
/// An axis-aligned box given by its minimum and maximum corners, written as
/// "minX,minY,minZ,maxX,maxY,maxZ".
/// </summary>
public class BoundingBox
{
    public Point3D Min { get; }
    public Point3D Max { get; }

    public BoundingBox(Point3D min, Point3D max)
    {
        Min = min ?? throw new ArgumentNullException(nameof(min));
        Max = max ?? throw new ArgumentNullException(nameof(max));
    }

    /// <summary>
    /// Null gives null; any other text must hold six numbers.
    /// </summary>
    public static BoundingBox? Parse(string? text)
    {
        return text == null ? null : FromValues(Numbers.Parse(text, 6, nameof(BoundingBox)));
    }

    /// <summary>
    /// Takes the list [minX, minY, minZ, maxX, maxY, maxZ]; null gives null.
    /// </summary>
    public static BoundingBox? ParseFromList(List<double>? values)
    {
        return values == null ? null : FromValues(Numbers.Check(values, 6, nameof(BoundingBox)));
    }

    public List<double> ToList() => Min.ToList().Concat(Max.ToList()).ToList();

    public override string ToString() => Numbers.Format(ToList());

    private static BoundingBox FromValues(double[] v) => new BoundingBox(new Point3D(v[0], v[1], v[2]), new Point3D(v[3], v[4], v[5]));
}
