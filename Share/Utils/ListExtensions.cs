namespace LorreVex.Share.Utils;

public static class ListExtensions
{
    /// <summary>
    /// Compares two lists item by item, after sorting both when ignoreOrder is set. A null list
    /// counts as an empty one.
    /// </summary>
    public static bool ListEquals<T>(this IEnumerable<T>? self, IEnumerable<T>? other, bool ignoreOrder = false)
    {
        var left = self ?? Enumerable.Empty<T>();
        var right = other ?? Enumerable.Empty<T>();
        return ignoreOrder ? left.Order().SequenceEqual(right.Order()) : left.SequenceEqual(right);
    }
}
