/*
 * Describes a pairing of a first and a second component with its result, with equality that can
 * skip the result ID and a sort by the two EnfIds.
 */
using System.Diagnostics.CodeAnalysis;

namespace LorreVex.Report.API.Application.PreviewData;

public class ComponentPair
{
    public string? ResultId { get; set; }

    public string? FirstComponentEnfid { get; set; }

    public string? SecondComponentEnfid { get; set; }

    public string? Result { get; set; }
}

public static class ComponentPairExtensions
{
    /// <summary>
    /// With ignoreResultId set, pairs match when both EnfIds and the Result text agree; string
    /// equality is ordinal, and two nulls count as equal.
    /// </summary>
    public static bool DeepEquals(this ComponentPair self, ComponentPair other, bool ignoreResultId = false)
    {
        if (!ignoreResultId && self.ResultId != other.ResultId)
        {
            return false;
        }
        if (self.FirstComponentEnfid != other.FirstComponentEnfid)
        {
            return false;
        }
        if (self.SecondComponentEnfid != other.SecondComponentEnfid)
        {
            return false;
        }
        return self.Result == other.Result;
    }

    /// <summary>
    /// The key is "first-second", e.g. "A-B"; a null EnfId leaves an empty segment.
    /// </summary>
    public static IOrderedEnumerable<ComponentPair> SortEx(this IEnumerable<ComponentPair> self)
    {
        return self.OrderBy(x => $"{x.FirstComponentEnfid}-{x.SecondComponentEnfid}");
    }
}

/// <summary>
/// Holds the flag for every comparison it makes; both arguments must be non-null.
/// </summary>
class ComponentPairEqualityComparer(bool ignoreResultId = false) : IEqualityComparer<ComponentPair>
{
    private bool _ignoreResultId = ignoreResultId;
    public bool Equals(ComponentPair? left, ComponentPair? right)
    {
        return ComponentPairExtensions.DeepEquals(left!, right!, _ignoreResultId);
    }

    public int GetHashCode([DisallowNull] ComponentPair val)
    {
        return val.GetHashCode();
    }
}
