/*
 * Defines the preview data types and, for most of them, a DeepEquals extension, a SortEx ordering
 * and an IEqualityComparer adapter. DeepEquals checks fields one by one and returns false at the
 * first mismatch. For a list field it either compares position by position or, with ignoreOrder,
 * sorts both sides with the item's SortEx and then compares pairwise. Comparers store their flags
 * at construction and forward them to DeepEquals, which is how ModelData passes ignoreOrder down
 * to elements and instances. Bounding boxes, reference planes and instance matrices are compared
 * after parsing and re-formatting, and ignoreResultId lets pair results match while their ids
 * differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorreVex.Share.Utils;
using LorreVex.Report.Domain.Type;

namespace LorreVex.Report.API.Application.PreviewData;

/// <summary>
/// Enfid is the key SortEx orders by. BoundingBox and ReferencePlane are text that DeepEquals
/// normalizes before comparing.
/// </summary>
public class Element
{
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string? BoundingBox { get; set; }
    public string? OwnerComponent { get; set; }
    public List<Property> Properties { get; set; }
    public string? ReferencePlane { get; set; }
    public string? Enfid { get; set; }
    public string? Cadid { get; set; }
}

public static class ElementExtensions
{
    /// <summary>
    /// Compares all eight fields in order. Properties go through PropertyEqualityComparer either
    /// position by position or, with ignoreOrder, after both lists are sorted by the Property
    /// SortEx; ignoreOrder affects only that list. In the ordered path SequenceEqual throws
    /// ArgumentNullException if either Properties list is null.
    /// </summary>
    public static bool DeepEquals(this Element self, Element other, bool ignoreOrder = false)
    {
        if (self.Name != other.Name) return false;
        if (self.Type != other.Type) return false;
        // Raw strings are not compared: both sides are parsed and printed again, so two texts
        // whose parsed forms print alike are equal. Null on both sides stays equal, and null on
        // one side only differs.
        if (self.BoundingBox.NormalizeBoundingBox() != other.BoundingBox.NormalizeBoundingBox()) return false;
        if (self.OwnerComponent != other.OwnerComponent) return false;
        if (!(ignoreOrder ? self.Properties.SortEx().SequenceEqual(other.Properties.SortEx(), new PropertyEqualityComparer()) : self.Properties.SequenceEqual(other.Properties, new PropertyEqualityComparer()))) return false;
        if (self.ReferencePlane.NormalizeReferencePlane() != other.ReferencePlane.NormalizeReferencePlane()) return false;
        if (self.Enfid != other.Enfid) return false;
        if (self.Cadid != other.Cadid) return false;
        return true;
    }

    /// <summary>
    /// OrderBy is stable, so elements sharing an Enfid keep their input order. Two lists holding
    /// such duplicates in different orders therefore still compare unequal under ignoreOrder.
    /// </summary>
    public static IOrderedEnumerable<Element> SortEx(this IEnumerable<Element> self)
    {
        return self.OrderBy(x => x.Enfid);
    }
    
    /// <summary>
    /// Null is returned unchanged so that two missing boxes compare equal without calling Parse.
    /// </summary>
    static string? NormalizeBoundingBox(this string? self)
    {
        if (self is null)
        {
            return self;
        }
        
        return BoundingBox.Parse(self).ToString();
    }
    
    /// <summary>
    /// Same null pass-through as NormalizeBoundingBox, here using ReferencePlane.Parse.
    /// </summary>
    static string? NormalizeReferencePlane(this string? self)
    {
        if (self is null)
        {
            return self;
        }
        
        return ReferencePlane.Parse(self).ToString();
    }
    
}

/// <summary>
/// Lets LINQ SequenceEqual use Element.DeepEquals. The ignoreOrder flag is fixed at construction
/// and passed to every comparison.
/// </summary>
internal class ElementEqualityComparer : IEqualityComparer<Element>
{
    private bool _ignoreOrder;
    
    public ElementEqualityComparer(bool ignoreOrder = false)
    {
        _ignoreOrder = ignoreOrder;
        
    }

    public bool Equals(Element left, Element right)
    {
        return left.DeepEquals(right, _ignoreOrder);
    }

    public int GetHashCode(Element val)
    {
        return val.GetHashCode();
    }
}

public class ElementPair
{
    public string? ResultId { get; set; }
    public string? OwnerComponentPairResultId { get; set; }
    public string? ComponentPairFirstEnfid { get; set; }
    public string? FirstElementEnfid { get; set; }
    public string? SecondElementEnfid { get; set; }
    public string? Result { get; set; }
    public List<PropertyResult> PropertyResults { get; set; }
}

public static class ElementPairExtensions
{
    /// <summary>
    /// ignoreResultId skips both ResultId and OwnerComponentPairResultId. Every other field,
    /// including the per-property results, is still compared. PropertyResults are compared in place
    /// or, with ignoreOrder, after both sides are sorted by the PropertyResult SortEx.
    /// </summary>
    public static bool DeepEquals(this ElementPair self, ElementPair other, bool ignoreOrder = false,
        bool ignoreResultId = false)
    {
        if (!ignoreResultId && self.ResultId != other.ResultId) return false;
        if (!ignoreResultId && self.OwnerComponentPairResultId != other.OwnerComponentPairResultId) return false;
        // ComponentPairFirstEnfid is always compared, as in GeomDiffResult.
        if (self.ComponentPairFirstEnfid != other.ComponentPairFirstEnfid) return false;
        if (self.FirstElementEnfid != other.FirstElementEnfid) return false;
        if (self.SecondElementEnfid != other.SecondElementEnfid) return false;
        if (self.Result != other.Result) return false;
        if (ignoreOrder)
        {
            return self.PropertyResults.SortEx().SequenceEqual(other.PropertyResults.SortEx(),
                new PropertyResultEqualityComparer());
        }
        else
        {
            return self.PropertyResults.SequenceEqual(other.PropertyResults, new PropertyResultEqualityComparer());
        }
        
    }

    /// <summary>
    /// The key joins both Enfids with a hyphen, and a null Enfid contributes an empty string. For
    /// example, FirstElementEnfid null and SecondElementEnfid "E2" give the key "-E2". Keys compare
    /// as strings.
    /// </summary>
    public static IOrderedEnumerable<ElementPair> SortEx(this IEnumerable<ElementPair> self)
    {
        return self.OrderBy(x => x.FirstElementEnfid + "-" + x.SecondElementEnfid);
    }
    
}

internal class ElementPairEqualityComparer : IEqualityComparer<ElementPair>
{
    /// <summary>
    /// Both flags hold for the lifetime of the instance and are forwarded on each Equals call.
    /// </summary>
    private bool _ignoreOrder;
    private bool _ignoreResultId;
    
    public ElementPairEqualityComparer(bool ignoreOrder = false, bool ignoreResultId = false)
    {
        _ignoreOrder = ignoreOrder;
        _ignoreResultId = ignoreResultId;
    }

    public bool Equals(ElementPair left, ElementPair right)
    {
        return left.DeepEquals(right, _ignoreOrder, _ignoreResultId);
    }

    public int GetHashCode(ElementPair val)
    {
        return val.GetHashCode();
    }
}

public class ElementTypeSetting
{
    public string? ElementType { get; set; }
    public string? ExecutionType { get; set; }
}

public static class ElementTypeSettingExtensions
{
    public static bool DeepEquals(this ElementTypeSetting self, ElementTypeSetting other, bool ignoreOrder = false)
    {
        return self.ElementType == other.ElementType &&
               self.ExecutionType == other.ExecutionType;
    }
    
    /// <summary>
    /// Orders by ElementType alone, so settings with the same ElementType keep their input order.
    /// Two lists that list one type with different ExecutionTypes in swapped order do not match
    /// after sorting.
    /// </summary>
    public static IOrderedEnumerable<ElementTypeSetting> SortEx(this IEnumerable<ElementTypeSetting> self)
    {
        return self.OrderBy(x => x.ElementType);
    }
    
}

internal class ElementTypeSettingEqualityComparer : IEqualityComparer<ElementTypeSetting>
{
    private bool _ignoreOrder;
    
    public ElementTypeSettingEqualityComparer(bool ignoreOrder = false)
    {
        _ignoreOrder = ignoreOrder;
        
    }

    public bool Equals(ElementTypeSetting left, ElementTypeSetting right)
    {
        return left.DeepEquals(right, _ignoreOrder);
    }

    public int GetHashCode(ElementTypeSetting val)
    {
        return val.GetHashCode();
    }
}

public class ExecutionProperty
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}

public static class ExecutionPropertyExtensions
{
    public static bool DeepEquals(this ExecutionProperty self, ExecutionProperty other, bool ignoreOrder = false)
    {
        return self.Key == other.Key &&
               self.Value == other.Value;
    }
    
    /// <summary>
    /// Orders by Key only; entries with duplicate keys keep their input order.
    /// </summary>
    public static IOrderedEnumerable<ExecutionProperty> SortEx(this IEnumerable<ExecutionProperty> self)
    {
        return self.OrderBy(x => x.Key);
    }
    
}

internal class ExecutionPropertyEqualityComparer : IEqualityComparer<ExecutionProperty>
{
    private bool _ignoreOrder;
    
    public ExecutionPropertyEqualityComparer(bool ignoreOrder = false)
    {
        _ignoreOrder = ignoreOrder;
        
    }

    public bool Equals(ExecutionProperty left, ExecutionProperty right)
    {
        return left.DeepEquals(right, _ignoreOrder);
    }

    public int GetHashCode(ExecutionProperty val)
    {
        return val.GetHashCode();
    }
}

/// <summary>
/// GeomDiffId is a long, while FirstProperty, SecondProperty and CommonProperty may each be null.
/// </summary>
public class GeomDiffResult
{
    public string? ResultId { get; set; }
    public string? OwnerComponentPairResultId { get; set; }
    public string? ComponentPairFirstEnfid { get; set; }
    public string? GeomDiffType { get; set; }
    public long GeomDiffId { get; set; }
    public GeomDiffResultProperty? FirstProperty { get; set; }
    public GeomDiffResultProperty? SecondProperty { get; set; }
    public GeomDiffResultCommonProperty? CommonProperty { get; set; }
}

public static class GeometryDiffExtensions
{
    /// <summary>
    /// As for ElementPair, ignoreResultId skips only ResultId and OwnerComponentPairResultId. The
    /// three nested properties go through extension methods that accept a null receiver, so a null
    /// on either side does not throw. FirstProperty and SecondProperty are compared with their own
    /// ignoreOrder left at false, so their lists must match position by position whatever
    /// ignoreOrder is here.
    /// </summary>
    public static bool DeepEquals(this GeomDiffResult self, GeomDiffResult other, bool ignoreOrder = false, bool ignoreResultId = false)
    {
        if (!ignoreResultId && self.ResultId != other.ResultId) return false;
        if (!ignoreResultId && self.OwnerComponentPairResultId != other.OwnerComponentPairResultId) return false;
        if (self.ComponentPairFirstEnfid != other.ComponentPairFirstEnfid) return false;
        if (self.GeomDiffType != other.GeomDiffType) return false;
        if (self.GeomDiffId != other.GeomDiffId) return false;
        if (!self.FirstProperty.DeepEquals(other.FirstProperty)) return false;
        if (!self.SecondProperty.DeepEquals(other.SecondProperty)) return false;
        if (!self.CommonProperty.DeepEquals(other.CommonProperty)) return false;
        return true;
    }
    
    public static IOrderedEnumerable<GeomDiffResult> SortEx(this IEnumerable<GeomDiffResult> self)
    {
        // GeomDiffId is written into the key as text, so ordering is by string, not by number. For
        // the same Enfid and type, id 10 gives a key ending "-10", which sorts before id 9's "-9".
        return self.OrderBy(x => $"{x.ComponentPairFirstEnfid}-{x.GeomDiffType}-{x.GeomDiffId}");
    }
}

internal class GeometryDiffEqualityComparer : IEqualityComparer<GeomDiffResult>
{
    private bool _ignoreOrder;
    private bool _ignoreResultId;
    
    public GeometryDiffEqualityComparer(bool ignoreOrder = false, bool ignoreResultId = false)
    {
        _ignoreOrder = ignoreOrder;
        _ignoreResultId = ignoreResultId;
    }
     
    public bool Equals(GeomDiffResult left, GeomDiffResult right)
    {
        return left.DeepEquals(right, _ignoreOrder, _ignoreResultId);
    }

    public int GetHashCode(GeomDiffResult val)
    {
        return val.GetHashCode();
    }
}

public class GeomDiffResultCommonProperty
{
    public string? PolygonInfo { get; set; }
}

public static class GeometryDiffCommonPropertyExtensions
{
    /// <summary>
    /// Two null values are equal; a null value on one side only is different.
    /// </summary>
    public static bool DeepEquals(this GeomDiffResultCommonProperty self, GeomDiffResultCommonProperty other)
    {
        if (self == null || other == null) return self == other;
        return self.PolygonInfo == other.PolygonInfo;
    }
}

internal class GeometryDiffCommonPropertyEqualityComparer: IEqualityComparer<GeomDiffResultCommonProperty>
{
    public bool Equals(GeomDiffResultCommonProperty left, GeomDiffResultCommonProperty right)
    {
        return left.DeepEquals(right);
    }

    public int GetHashCode(GeomDiffResultCommonProperty val)
    {
        return val.GetHashCode();
    }
}

public class GeomDiffResultProperty
{
    public string? Feature { get; set; }
    public string? MaxDist { get; set; }
    public List<double> MaxDistCod { get; set; }
    public string? MaxDistCodForDisplay { get; set; }
    public List<string> RelatedCadIds { get; set; }
    public List<string> RelatedEnfIds { get; set; }
    public List<double> DistancesToRelatedEnfId { get; set; }
    public List<double> LocalMMBox { get; set; }
    public string? MinDist { get; set; }
    public List<string> FeatureNames { get; set; }
    public List<string> RelevantVolumeEnfIds { get; set; }
}

public static class GeometryDiffPropertyExtensions
{
    /// <summary>
    /// Equal only when both sides are null, or when both are non-null and every field matches. The
    /// seven list fields go through ListEquals with this ignoreOrder. The four string fields are
    /// compared exactly, so MaxDist and MinDist match as text, not as numbers.
    /// </summary>
    public static bool DeepEquals(this GeomDiffResultProperty self, GeomDiffResultProperty other, bool ignoreOrder = false)
    {
        if (self == null || other == null) return self == other;
        return self.Feature == other.Feature &&
               self.MaxDist == other.MaxDist &&
               self.MinDist == other.MinDist &&
               self.MaxDistCod.ListEquals(other.MaxDistCod, ignoreOrder) &&
               self.MaxDistCodForDisplay == other.MaxDistCodForDisplay &&
               self.RelatedCadIds.ListEquals(other.RelatedCadIds, ignoreOrder) &&
               self.RelatedEnfIds.ListEquals(other.RelatedEnfIds, ignoreOrder) &&
               self.DistancesToRelatedEnfId.ListEquals(other.DistancesToRelatedEnfId, ignoreOrder) &&
               self.LocalMMBox.ListEquals(other.LocalMMBox, ignoreOrder) &&
               self.FeatureNames.ListEquals(other.FeatureNames, ignoreOrder) &&
               self.RelevantVolumeEnfIds.ListEquals(other.RelevantVolumeEnfIds, ignoreOrder);
    }
}

/// <summary>
/// Equals passes no flag, so these comparisons always run with ignoreOrder false.
/// </summary>
internal class GeometryDiffPropertyEqualityComparer : IEqualityComparer<GeomDiffResultProperty>
{
    public bool Equals(GeomDiffResultProperty left, GeomDiffResultProperty right)
    {
        return left.DeepEquals(right);
    }

    public int GetHashCode(GeomDiffResultProperty val)
    {
        return val.GetHashCode();
    }
}

public class GroupingResult
{
    public string? ElementType { get; set; }
    public string? PropertyKey { get; set; }
    public List<CandidatePair> CandidatePairs { get; set; }
}


public static class GroupingResultExtensions
{
    /// <summary>
    /// Returns false unless ElementType and PropertyKey both match. Only then are CandidatePairs
    /// compared, either in place or after the CandidatePair SortEx on both sides.
    /// </summary>
    public static bool DeepEquals(this GroupingResult self, GroupingResult other, bool ignoreOrder = false)
    {
        if (self.ElementType == other.ElementType && self.PropertyKey == other.PropertyKey)
        {
            if (ignoreOrder)
            {
                return self.CandidatePairs.SortEx().SequenceEqual(other.CandidatePairs.SortEx(), new CandidatePairEqualityComparer());
            }
            else
            {
                return self.CandidatePairs.SequenceEqual(other.CandidatePairs, new CandidatePairEqualityComparer());
            }
        }

        return false;
    }
    
    public static IOrderedEnumerable<GroupingResult> SortEx(this IEnumerable<GroupingResult> self)
    {
        // The count is appended as a tiebreak for groups that share type and key, for example
        // "Wall-Height-3". Because the key is text, a count of 12 sorts before 3. A null
        // CandidatePairs throws NullReferenceException inside the key selector when the sort runs.
        return self.OrderBy(x => $"{x.ElementType}-{x.PropertyKey}-{x.CandidatePairs.Count}");
    }
}

internal class GroupingResultEqualityComparer : IEqualityComparer<GroupingResult>
{
    private bool _ignoreOrder;
    
    public GroupingResultEqualityComparer(bool ignoreOrder = false)
    {
        _ignoreOrder = ignoreOrder;
    }

    public bool Equals(GroupingResult left, GroupingResult right)
    {
        return left.DeepEquals(right, _ignoreOrder);
    }

    public int GetHashCode(GroupingResult val)
    {
        return val.GetHashCode();
    }
}

/// <summary>
/// Identified by AliasIndex. Parent and child links refer to other instances by AliasIndex.
/// </summary>
public class Instance
{
    public int AliasIndex { get; set; }
    public string? Enfid { get; set; }
    public List<Property>? Properties { get; set; }
    public string? OriginalComponentEnfid { get; set; }
    public string? OriginalInstanceEnfid { get; set; }
    public int? ParentInstanceAliasIndex { get; set; }
    public List<int>? ChildInstanceAliasIndexes { get; set; }
    public string? GlobalBoundingBox { get; set; }
    public string? GlobalInstanceMatrix { get; set; }
}

public static class InstanceExtensions
{
    /// <summary>
    /// Checks AliasIndex and Enfid first, then Properties, sorted by the Property SortEx when
    /// ignoreOrder is set. The remaining fields follow in one short-circuit chain.
    /// ChildInstanceAliasIndexes goes through ListEquals with ignoreOrder, and the global box and
    /// matrix are compared after normalization. Properties is nullable here, but the ordered path
    /// hands it to SequenceEqual, which throws on null.
    /// </summary>
    public static bool DeepEquals(this Instance self, Instance other, bool ignoreOrder = false)
    {
        if (self.AliasIndex != other.AliasIndex || self.Enfid != other.Enfid) return false;
        if (ignoreOrder ? !self.Properties.SortEx().SequenceEqual(other.Properties.SortEx(), new PropertyEqualityComparer()) : !self.Properties.SequenceEqual(other.Properties, new PropertyEqualityComparer())) return false;
        if (self.OriginalComponentEnfid != other.OriginalComponentEnfid || self.OriginalInstanceEnfid != other.OriginalInstanceEnfid || self.ParentInstanceAliasIndex != other.ParentInstanceAliasIndex || !self.ChildInstanceAliasIndexes.ListEquals(other.ChildInstanceAliasIndexes, ignoreOrder) || self.GlobalBoundingBox.NormalizeBoundingBox() != other.GlobalBoundingBox.NormalizeBoundingBox() || self.GlobalInstanceMatrix.NormalizeInstanceMatrix() != other.GlobalInstanceMatrix.NormalizeInstanceMatrix()) return false;
        return true;
    }
    
    public static IOrderedEnumerable<Instance> SortEx(this IEnumerable<Instance> self)
    {
        // Orders by the integer AliasIndex, so unlike the string keys elsewhere, 10 sorts after 9.
        return self.OrderBy(x => x.AliasIndex);
    }
    
    /// <summary>
    /// Repeats the Element helper because that one is private to ElementExtensions.
    /// </summary>
    static string? NormalizeBoundingBox(this string? self)
    {
        if (self is null)
        {
            return self;
        }
        
        return BoundingBox.Parse(self).ToString();
    }
    
    /// <summary>
    /// Null passes through, so two missing matrices are equal. Otherwise the compared text comes
    /// from InstanceMatrix.Parse followed by ToString.
    /// </summary>
    static string? NormalizeInstanceMatrix(this string? self)
    {
        if (self is null)
        {
            return self;
        }
        
        return InstanceMatrix.Parse(self).ToString();
    }
    
}

internal class InstanceEqualityComparer : IEqualityComparer<Instance>
{
    private bool _ignoreOrder;
    
    public InstanceEqualityComparer(bool ignoreOrder = false)
    {
        _ignoreOrder = ignoreOrder;
        
    }

    public bool Equals(Instance left, Instance right)
    {
        return left.DeepEquals(right, _ignoreOrder);
    }

    public int GetHashCode(Instance val)
    {
        return val.GetHashCode();
    }
}

public class InstancePair
{
    public string? ResultId { get; set; }
    public int? FirstInstanceAliasIndex { get; set; }
    public int? SecondInstanceAliasIndex { get; set; }
    public string? Result { get; set; }
    public List<PropertyResult> PropertyResults { get; set; }
}

public static class InstancePairExtensions
{
    /// <summary>
    /// Unlike ElementPair, ignoreResultId skips only ResultId because this type has no owner id.
    /// The alias indexes are nullable ints, so null equals null and null differs from any value.
    /// </summary>
    public static bool DeepEquals(this InstancePair self, InstancePair other, bool ignoreOrder = false, bool ignoreResultId = false)
    {
        if (!ignoreResultId && self.ResultId != other.ResultId) return false;
        if (self.FirstInstanceAliasIndex != other.FirstInstanceAliasIndex) return false;
        if (self.SecondInstanceAliasIndex != other.SecondInstanceAliasIndex) return false;
        if (self.Result != other.Result) return false;
        
        if (ignoreOrder)
        {
            return self.PropertyResults.SortEx().SequenceEqual(other.PropertyResults.SortEx(),
                new PropertyResultEqualityComparer());
        }
        else
        {
            return self.PropertyResults.SequenceEqual(other.PropertyResults, new PropertyResultEqualityComparer());
        }
        
    }

    public static IOrderedEnumerable<InstancePair> SortEx(this IEnumerable<InstancePair> self)
    {
        // Null indexes become empty text, so the pair (null, 4) gets the key "-4". Keys compare as
        // strings, so a first index of 10 sorts before 2.
        return self.OrderBy(x => $"{x.FirstInstanceAliasIndex}-{x.SecondInstanceAliasIndex}");
    }
}

internal class InstancePairEqualityComparer : IEqualityComparer<InstancePair>
{
    private bool _ignoreOrder;
    private bool _ignoreResultId;
    
    public InstancePairEqualityComparer(bool ignoreOrder = false, bool ignoreResultId = false)
    {
        _ignoreOrder = ignoreOrder;
        _ignoreResultId = ignoreResultId;
    }

    public bool Equals(InstancePair left, InstancePair right)
    {
        return left.DeepEquals(right, _ignoreOrder, _ignoreResultId);
    }

    public int GetHashCode(InstancePair val)
    {
        return val.GetHashCode();
    }
}

public class ModelData
{
    public ModelInfo Model { get; set; }
    public List<Component> Components { get; set; }
    public List<Element> Elements { get; set; }
    public List<Instance> Instances { get; set; }
}

public static class ModelDataExtensions
{
    /// <summary>
    /// Checks Model first, then Components, Elements and Instances in that order. When ignoreOrder
    /// is set, each list is sorted by its SortEx on both sides. ignoreOrder is also passed into the
    /// Element and Instance comparers, so their nested lists follow the same rule. Model must be
    /// non-null on both sides because ModelInfo.DeepEquals reads its fields directly.
    /// </summary>
    public static bool DeepEquals(this ModelData self, ModelData other, bool ignoreOrder = false)
    {
        if (!self.Model.DeepEquals(other.Model)) return false;
        // Components hold no lists, so their comparer takes no ignoreOrder.
        if (ignoreOrder ? !self.Components.SortEx().SequenceEqual(other.Components.SortEx(), new ComponentEqualityComparer()) : !self.Components.SequenceEqual(other.Components, new ComponentEqualityComparer())) return false;
        if (ignoreOrder ? !self.Elements.SortEx().SequenceEqual(other.Elements.SortEx(), new ElementEqualityComparer(ignoreOrder)) : !self.Elements.SequenceEqual(other.Elements, new ElementEqualityComparer(ignoreOrder))) return false;
        if (ignoreOrder ? !self.Instances.SortEx().SequenceEqual(other.Instances.SortEx(), new InstanceEqualityComparer(ignoreOrder)) : !self.Instances.SequenceEqual(other.Instances, new InstanceEqualityComparer(ignoreOrder))) return false;
        return true;
    }
}

public class ModelInfo
{
    public string? CadFile { get; set; }
    public long CadId { get; set; }
    public long? CadSize { get; set; }
    public int TopInstanceAliasIndex { get; set; }
    public string? CadVersion { get; set; }
    public string? ExecutedCadVersion { get; set; }
}

public static class ModelInfoExtensions
{
    public static bool DeepEquals(this ModelInfo self, ModelInfo other)
    {
        // All six fields must match. CadSize is a long?, so two null sizes compare equal while
        // null compared with 0 does not.
        if (self.CadFile != other.CadFile || self.CadId != other.CadId || self.CadSize != other.CadSize || self.TopInstanceAliasIndex != other.TopInstanceAliasIndex || self.CadVersion != other.CadVersion || self.ExecutedCadVersion != other.ExecutedCadVersion) return false;
        return true;
    }
}

/// <summary>
/// Holds the two compared models together with nullable lists of pair results, diff results and
/// settings.
/// </summary>
public class PreviewData
{
    public string? version { get; set; }
    public ModelData FirstModel { get; set; }
    public ModelData SecondModel { get; set; }
    public List<ComponentPair>? ComponentPairs { get; set; }
    public List<ElementPair>? ElementPairs { get; set; }
    public List<InstancePair>? InstancePairs { get; set; }
    public List<GeomDiffResult>? GeomDiffResults { get; set; }
    public List<BrepAttrResult>? BrepAttrResults { get; set; }
    public List<GroupingResult>? GroupingResults { get; set; }
    public List<ElementTypeSetting>? ElementTypeSettings { get; set; }
    public List<ExecutionProperty>? ExecutionProperties { get; set; }
    public List<ValidationSetting>? ValidationSettings { get; set; }
}
