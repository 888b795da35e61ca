/*
 * Decides whether two preview data sets hold the same content, and supplies the equality pieces
 * for properties, property results and validation settings. DeepEquals checks each part in a fixed
 * order and returns false at the first difference. With ignoreOrder, each list is sorted by its
 * type's SortEx before a pairwise compare, and ignoreResultId goes only to the pair,
 * geometric-difference and B-rep comparers. Four private helpers share one null rule for optional
 * lists, and each comparer class wraps a DeepEquals so it can be handed to SequenceEqual.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorreVex.Report.API.Application.PreviewData
{
    public static class PreviewDataExtensions
    {
        public static bool DeepEquals(this PreviewData self, PreviewData other, bool ignoreOrder = false, bool ignoreResultId = false)
        {
            // The two models are compared through their own DeepEquals, and ignoreResultId is not
            // passed to them.
            if (!self.FirstModel.DeepEquals(other.FirstModel, ignoreOrder))
            {
                return false;
            }

            if (!self.SecondModel.DeepEquals(other.SecondModel, ignoreOrder))
            {
                return false;
            }

            // Pair and element type setting lists are read without a null check, so a null list on
            // either side throws here instead of being treated as empty.
            var componentPairComparer = new ComponentPairEqualityComparer(ignoreResultId);
            // With ignoreOrder, both lists are sorted by SortEx and then walked in step, so equal
            // lengths are still required and only items at the same sorted position are compared.
            var isSameComponentPairs = ignoreOrder
                ? self.ComponentPairs.SortEx().SequenceEqual(other.ComponentPairs.SortEx(), componentPairComparer)
                : self.ComponentPairs.SequenceEqual(other.ComponentPairs, componentPairComparer);
            if (!isSameComponentPairs)
            {
                return false;
            }

            // Unlike the component pair comparer, the element and instance pair comparers also
            // receive ignoreOrder.
            var elementPairComparer = new ElementPairEqualityComparer(ignoreOrder, ignoreResultId);
            var isSameElementPairs = ignoreOrder
                ? self.ElementPairs.SortEx().SequenceEqual(other.ElementPairs.SortEx(), elementPairComparer)
                : self.ElementPairs.SequenceEqual(other.ElementPairs, elementPairComparer);
            if (!isSameElementPairs)
            {
                return false;
            }

            var instancePairComparer = new InstancePairEqualityComparer(ignoreOrder, ignoreResultId);
            var isSameInstancePairs = ignoreOrder
                ? self.InstancePairs.SortEx().SequenceEqual(other.InstancePairs.SortEx(), instancePairComparer)
                : self.InstancePairs.SequenceEqual(other.InstancePairs, instancePairComparer);
            if (!isSameInstancePairs)
            {
                return false;
            }

            // The geometric-difference and B-rep lists go through helpers that accept null or
            // empty lists; see IsSameGeomDiffResult.
            if (!IsSameGeomDiffResult(self.GeomDiffResults, other.GeomDiffResults, ignoreOrder, ignoreResultId))
            {
                return false;
            }

            if (!IsSameBrepAttrResult(self.BrepAttrResults, other.BrepAttrResults, ignoreOrder, ignoreResultId))
            {
                return false;
            }

            // Grouping results are equal when both are null, or when both are present and match.
            // If only one side is null, they differ. Unlike the geometric-difference, B-rep,
            // execution-property and validation-setting lists, an empty list and a null list do not
            // count as equal here.
            if (self.GroupingResults != null && other.GroupingResults != null)
            {
                // ignoreOrder sorts the grouping lists, but this comparer gets no alias lists, so
                // the candidate pairs inside each result are still compared as ordered raw
                // indices.
                var groupingResultComparer = new GroupingResultEqualityComparer(ignoreOrder);
                var isSameGroupingResults = ignoreOrder
                    ? self.GroupingResults.SortEx().SequenceEqual(other.GroupingResults.SortEx(), groupingResultComparer)
                    : self.GroupingResults.SequenceEqual(other.GroupingResults, groupingResultComparer);
                if (!isSameGroupingResults)
                {
                    return false;
                }
            }
            else if (self.GroupingResults != null || other.GroupingResults != null)
            {
                return false;
            }

            // Element type settings, execution properties and validation settings are compared
            // without ignoreResultId.
            var elementTypeSettingComparer = new ElementTypeSettingEqualityComparer(ignoreOrder);
            var isSameElementTypeSettings = ignoreOrder
                ? self.ElementTypeSettings.SortEx().SequenceEqual(other.ElementTypeSettings.SortEx(), elementTypeSettingComparer)
                : self.ElementTypeSettings.SequenceEqual(other.ElementTypeSettings, elementTypeSettingComparer);
            if (!isSameElementTypeSettings)
            {
                return false;
            }

            if (!IsSameExecutionProperty(self.ExecutionProperties, other.ExecutionProperties, ignoreOrder))
            {
                return false;
            }

            if (!IsSameValidationSetting(self.ValidationSettings, other.ValidationSettings, ignoreOrder))
            {
                return false;
            }

            // Reached only after every part above matched; an early false skips all later checks,
            // including any throw from a null list further down.
            return true;
        }

        /// <summary>
        /// Null and empty count as the same, so both sides null or empty returns true; for example,
        /// null against [] is equal. If only one side is null, the other must then be non-empty, so
        /// the result is false. With two non-null lists, [] against [x] falls through to
        /// SequenceEqual, which fails on length.
        /// </summary>
        private static bool IsSameGeomDiffResult(IEnumerable<GeomDiffResult> left, IEnumerable<GeomDiffResult> right,
            bool ignoreOrder, bool ignoreResultId)
        {
            if ((left == null || !left.Any()) && (right == null || !right.Any()))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            var comparer = new GeometryDiffEqualityComparer(ignoreOrder, ignoreResultId);
            // Uses the same sort-then-walk compare as the top-level lists in DeepEquals.
            return ignoreOrder
                ? left.SortEx().SequenceEqual(right.SortEx(), comparer)
                : left.SequenceEqual(right, comparer);
        }

        /// <summary>
        /// Follows the same null and empty rule as IsSameGeomDiffResult, with the B-rep comparer.
        /// </summary>
        private static bool IsSameBrepAttrResult(IEnumerable<BrepAttrResult> left, IEnumerable<BrepAttrResult> right,
            bool ignoreOrder, bool ignoreResultId)
        {
            if ((left == null || !left.Any()) && (right == null || !right.Any()))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            var comparer = new BrepAttrEqualityComparer(ignoreOrder, ignoreResultId);
            return ignoreOrder
                ? left.SortEx().SequenceEqual(right.SortEx(), comparer)
                : left.SequenceEqual(right, comparer);
        }

        /// <summary>
        /// Follows the same rule again; this comparer takes ignoreOrder but not ignoreResultId.
        /// </summary>
        private static bool IsSameExecutionProperty(IEnumerable<ExecutionProperty> left, IEnumerable<ExecutionProperty> right,
            bool ignoreOrder)
        {
            if ((left == null || !left.Any()) && (right == null || !right.Any()))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            var comparer = new ExecutionPropertyEqualityComparer(ignoreOrder);
            return ignoreOrder
                ? left.SortEx().SequenceEqual(right.SortEx(), comparer)
                : left.SequenceEqual(right, comparer);
        }

        /// <summary>
        /// Follows the same rule for validation settings, which SortEx orders by Key.
        /// </summary>
        private static bool IsSameValidationSetting(IEnumerable<ValidationSetting> left, IEnumerable<ValidationSetting> right,
            bool ignoreOrder)
        {
            if ((left == null || !left.Any()) && (right == null || !right.Any()))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            var comparer = new ValidationSettingEqualityComparer(ignoreOrder);
            return ignoreOrder
                ? left.SortEx().SequenceEqual(right.SortEx(), comparer)
                : left.SequenceEqual(right, comparer);
        }
    }

    public class Property
    {
        public string Key { get; set; }

        public string ValueType { get; set; }

        public string Category { get; set; }

        public string Value { get; set; }

        public string DisplayValue { get; set; }
    }

    public static class PropertyExtensions
    {
        /// <summary>
        /// All five strings must match under ordinal, case-sensitive string equality. Two null
        /// fields count as equal, but a null self throws.
        /// </summary>
        public static bool DeepEquals(this Property self, Property other)
        {
            return self.Key == other.Key &&
                self.ValueType == other.ValueType &&
                self.Category == other.Category &&
                self.Value == other.Value &&
                self.DisplayValue == other.DisplayValue;
        }

        /// <summary>
        /// OrderBy is stable, so properties sharing a Key stay in source order, and sorted compares
        /// of lists with repeated keys still depend on that order. Null keys sort first.
        /// </summary>
        public static IOrderedEnumerable<Property> SortEx(this IEnumerable<Property> self)
            => self.OrderBy(x => x.Key);
    }

    internal class PropertyEqualityComparer : System.Collections.Generic.IEqualityComparer<Property>
    {
        public bool Equals(Property left, Property right)
            => PropertyExtensions.DeepEquals(left, right);

        /// <summary>
        /// SequenceEqual uses only Equals; this hash is the object's identity hash, not one derived
        /// from the compared fields.
        /// </summary>
        public int GetHashCode(Property val)
            => val.GetHashCode();
    }

    /// <summary>
    /// Pairs a property key with a result string and a UsingEnf flag, all three of which DeepEquals
    /// compares.
    /// </summary>
    public class PropertyResult
    {
        public string Key { get; set; }

        public string Result { get; set; }

        public bool UsingEnf { get; set; }
    }

    public static class PropertyResultExtensions
    {
        /// <summary>
        /// Key, Result and the UsingEnf flag must all match; as with Property, a null self throws.
        /// </summary>
        public static bool DeepEquals(this PropertyResult self, PropertyResult other)
        {
            return self.Key == other.Key &&
                self.Result == other.Result &&
                self.UsingEnf == other.UsingEnf;
        }

        public static IOrderedEnumerable<PropertyResult> SortEx(this IEnumerable<PropertyResult> self)
           => self.OrderBy(x => x.Key);
    }

    internal class PropertyResultEqualityComparer : System.Collections.Generic.IEqualityComparer<PropertyResult>
    {
        public bool Equals(PropertyResult left, PropertyResult right)
            => PropertyResultExtensions.DeepEquals(left, right);

        public int GetHashCode(PropertyResult val)
            => val.GetHashCode();
    }

    public class ValidationSetting
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public static class ValidationSettingExtensions
    {
        /// <summary>
        /// Key, Name and Value must match ordinally, and null fields on both sides count as equal.
        /// </summary>
        public static bool DeepEquals(this ValidationSetting self, ValidationSetting other, bool ignoreOrder = false) =>
            self.Key == other.Key &&
            self.Name == other.Name &&
            self.Value == other.Value;
        public static IOrderedEnumerable<ValidationSetting> SortEx(this IEnumerable<ValidationSetting> self)
            => self.OrderBy(x => x.Key);
    }

    internal class ValidationSettingEqualityComparer : System.Collections.Generic.IEqualityComparer<ValidationSetting>
    {
        private bool _ignoreOrder;

        public ValidationSettingEqualityComparer(bool ignoreOrder = false) => _ignoreOrder = ignoreOrder;

        public bool Equals(ValidationSetting left, ValidationSetting right)
            => ValidationSettingExtensions.DeepEquals(left, right, _ignoreOrder);

        /// <summary>
        /// As with the other comparers here, hashing falls back to object identity, and
        /// SequenceEqual does not call it.
        /// </summary>
        public int GetHashCode(ValidationSetting val)
            => val.GetHashCode();
    }
}
