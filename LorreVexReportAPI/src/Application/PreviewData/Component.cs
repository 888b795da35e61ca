/*
 * Describes one component for preview, with equality over all six fields and a sort by EnfId.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using LorreVex.Report.Domain.Type;

namespace LorreVex.Report.API.Application.PreviewData;

public class Component
{
    public string? ComponentType { get; set; }

    public string? Name { get; set; }

    public string? Enfid { get; set; }

    public string? Cadid { get; set; }

    public string? GeometryType { get; set; }

    public string? BoundingBox { get; set; }
}

public static class ComponentExtensions
{
    /// <summary>
    /// Bounding boxes are compared after normalization, so two texts describing the same box in
    /// different formatting count as equal; the other fields use ordinal string equality.
    /// </summary>
    public static bool DeepEquals(this Component self, Component other)
    {
        return self.ComponentType == other.ComponentType &&
            self.Name == other.Name &&
            self.Enfid == other.Enfid &&
            self.Cadid == other.Cadid &&
            self.GeometryType == other.GeometryType &&
            self.BoundingBox.NormalizeBoundingBox() == other.BoundingBox.NormalizeBoundingBox();
    }

    /// <summary>
    /// Uses the default string comparer, under which null Enfids sort before all others.
    /// </summary>
    public static IOrderedEnumerable<Component> SortEx(this IEnumerable<Component> self)
    {
        return self.OrderBy(x => x.Enfid);
    }

    /// <summary>
    /// Null stays null so that two missing boxes still compare equal; other text is parsed by
    /// BoundingBox.Parse and written out again by its ToString.
    /// </summary>
    private static string? NormalizeBoundingBox(this string? self)
    {
        if (self == null)
        {
            return self;
        }

        return BoundingBox.Parse(self).ToString();
    }
}

class ComponentEqualityComparer : IEqualityComparer<Component>
{
    public bool Equals(Component? left, Component? right)
    {
        return ComponentExtensions.DeepEquals(left!, right!);
    }

    public int GetHashCode([DisallowNull] Component val)
    {
        return val.GetHashCode();
    }
}
