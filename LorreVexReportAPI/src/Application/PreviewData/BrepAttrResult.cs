/*
 * Describes one Brep attribute comparison result with optional first-side and second-side details,
 * and supplies field-by-field equality and a sort for lists of such results. DeepEquals on a
 * result checks its scalar fields in turn, then hands both side properties to the property
 * comparison. That comparison checks their four lists through ListEquals with the same ignoreOrder
 * flag. The equality comparer classes wrap these checks so they can be passed to LINQ methods that
 * take an IEqualityComparer.
 */
using System.Diagnostics.CodeAnalysis;
using LorreVex.Share.Utils;

namespace LorreVex.Report.API.Application.PreviewData;

public class BrepAttrResult
{
    /// <summary>
    /// 比較結果の項目ID
    /// </summary>
    public string ResultId { get; set; } = default!;

    /// <summary>
    /// 親のComponent PairのResultId
    /// </summary>
    public string OwnerComponentPairResultId { get; set; } = default!;

    /// <summary>
    /// 親のComponent Pairの左側ENFID
    /// </summary>
    public string ComponentPairFirstEnfid { get; set; } = default!;
    
     /// <summary>
    /// Brep属性判定 Type
    /// </summary>
    public string BrepAttrType { get; set; } = default!;

    /// <summary>
    /// 判定対象プロパティキー
    /// </summary>
    public string? PropertyKey { get; set; } = default!;

    /// <summary>
    /// 判定対象プロパティの型
    /// </summary>
    public string ValueType { get; set; } = default!;

    /// <summary>
    /// 比較結果
    /// </summary>
    public string Result { get; set; } = default!;

    /// <summary>
    /// first側の情報
    /// </summary>
    public BrepAttrResultProperty? FirstProperty { get; set; }

    /// <summary>
    /// second側の情報
    /// </summary>
    public BrepAttrResultProperty? SecondProperty { get; set; }
}

public static class BrepAttrExtensions
{
    /// <summary>
    /// Compares fields in order and stops at the first difference. ignoreResultId skips both
    /// ResultId and OwnerComponentPairResultId, so results whose IDs differ can still match. The
    /// remaining fields use ordinal string equality, under which two nulls are equal.
    /// </summary>
    public static bool DeepEquals(this BrepAttrResult self, BrepAttrResult other, bool ignoreOrder = false, bool ignoreResultId = false)
    {
        if (!ignoreResultId && self.ResultId != other.ResultId)
        {
            return false;
        }
        if (!ignoreResultId && self.OwnerComponentPairResultId != other.OwnerComponentPairResultId)
        {
            return false;
        }
        if (self.ComponentPairFirstEnfid != other.ComponentPairFirstEnfid)
        {
            return false;
        }
        if (self.BrepAttrType != other.BrepAttrType)
        {
            return false;
        }
        if (self.PropertyKey != other.PropertyKey)
        {
            return false;
        }
        if (self.ValueType != other.ValueType)
        {
            return false;
        }
        if (self.Result != other.Result)
        {
            return false;
        }
        // Both sides are passed on with null suppressed; the property comparison takes two unset
        // properties as equal and one unset property as different.
        if (!BrepAttrPropertyExtensions.DeepEquals(self.FirstProperty!, other.FirstProperty!, ignoreOrder))
        {
            return false;
        }
        if (!BrepAttrPropertyExtensions.DeepEquals(self.SecondProperty!, other.SecondProperty!, ignoreOrder))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// For example, first EnfId A, type T, key K, first values x and y, and no second property give
    /// the key "A-T-K-x,y-"; a missing property leaves an empty last segment.
    /// </summary>
    public static IOrderedEnumerable<BrepAttrResult> SortEx(this IEnumerable<BrepAttrResult> self)
    {
        // Sorting uses a joined string key, with the items of each value list joined by ",".
        return self.OrderBy(x => $"{x.ComponentPairFirstEnfid}-{x.BrepAttrType}-{x.PropertyKey}-{string.Join(",", x.FirstProperty?.Values ?? [])}-{string.Join(",", x.SecondProperty?.Values ?? [])}");
    }
}

/// <summary>
/// Wraps DeepEquals with the flags fixed in its constructor; both arguments must be non-null
/// because their fields are read directly.
/// </summary>
class BrepAttrEqualityComparer(bool ignoreOrder = false, bool ignoreResultId = false) : IEqualityComparer<BrepAttrResult>
{
    private bool _ignoreOrder = ignoreOrder;
    private bool _ignoreResultId = ignoreResultId;

    public bool Equals(BrepAttrResult? left, BrepAttrResult? right)
    {
        return BrepAttrExtensions.DeepEquals(left!, right!, _ignoreOrder, _ignoreResultId);
    }

    public int GetHashCode([DisallowNull] BrepAttrResult val)
    {
        return val.GetHashCode();
    }
}

/// <summary>
/// Brep属性判定結果のプロパティ
/// </summary>
public class BrepAttrResultProperty
{
    /// <summary>
    /// 判定値
    /// </summary>
    public List<string>? Values { get; set; }

    /// <summary>
    /// 関連箇所の３次元位置
    /// </summary>
    public List<double>? BoundingBox { get; set; }

    /// <summary>
    /// 関連するENFID
    /// </summary>
    public List<string>? RelatedEnfIds { get; set; }

    /// <summary>
    /// 関連するCAD ID
    /// </summary>
    public List<string>? RelatedCadIds { get; set; }
}

public static class BrepAttrPropertyExtensions
{
    /// <summary>
    /// Two null properties count as equal and one null as different; otherwise all four lists must
    /// match, and the &amp;&amp; chain stops at the first list that differs.
    /// </summary>
    public static bool DeepEquals(this BrepAttrResultProperty self, BrepAttrResultProperty other, bool ignoreOrder = false)
    {
        if (self == null || other == null) { return self == other; }
        return self.Values.ListEquals(other.Values, ignoreOrder) &&
            self.BoundingBox.ListEquals(other.BoundingBox, ignoreOrder) &&
            self.RelatedEnfIds.ListEquals(other.RelatedEnfIds, ignoreOrder) &&
            self.RelatedCadIds.ListEquals(other.RelatedCadIds, ignoreOrder);
    }
}

/// <summary>
/// Always compares with ignoreOrder left false, so list order counts; both arguments are passed on
/// with null suppressed.
/// </summary>
class BrepAttrPropertyEqualityComparer : IEqualityComparer<BrepAttrResultProperty>
{
    public bool Equals(BrepAttrResultProperty? left, BrepAttrResultProperty? right)
    {
        return BrepAttrPropertyExtensions.DeepEquals(left!, right!);
    }

    public int GetHashCode([DisallowNull] BrepAttrResultProperty val)
    {
        return val.GetHashCode();
    }
}
