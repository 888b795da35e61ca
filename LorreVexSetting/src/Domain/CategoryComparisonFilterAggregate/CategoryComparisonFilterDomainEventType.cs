/*
 * Lists the kinds of category comparison filter events; each event class reports its kind's id as
 * EventTypeId, 1 for Created and 2 for Updated.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.CategoryComparisonFilterAggregate
{
    public class CategoryComparisonFilterDomainEventType : Enumeration
    {
        public CategoryComparisonFilterDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        public static CategoryComparisonFilterDomainEventType Created = new CategoryComparisonFilterDomainEventType(1, nameof(Created));
        public static CategoryComparisonFilterDomainEventType Updated = new CategoryComparisonFilterDomainEventType(2, nameof(Updated));
    }
}
