/*
 * Fixed set of event categories, one per aggregate kind that raises configuration events. Each
 * event class picks one entry, and its Id goes into the event header as CategoryId.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.DomainEvent
{
    /// <summary>
    /// Which aggregate an event belongs to; stored records refer to the ids, so existing ids must
    /// not change.
    /// </summary>
    public class EventCategory : Enumeration
    {
        /// <summary>
        /// Each entry is built with an explicit id and the name of its own field.
        /// </summary>
        public EventCategory(int id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Ids run from 1 to 8 in declaration order. For example, ElementTypeSettingCreated stores
        /// CategoryId 2 and GroupingSettingCreated stores CategoryId 4.
        /// </summary>
        public static EventCategory Draft                     = new EventCategory(1, nameof(Draft));
        public static EventCategory ElementTypeSetting        = new EventCategory(2, nameof(ElementTypeSetting));
        public static EventCategory MappingSetting            = new EventCategory(3, nameof(MappingSetting));
        public static EventCategory GroupingSetting           = new EventCategory(4, nameof(GroupingSetting));
        public static EventCategory ComparingSetting          = new EventCategory(5, nameof(ComparingSetting));
        public static EventCategory CategoryComparisonFilter  = new EventCategory(6, nameof(CategoryComparisonFilter));
        public static EventCategory ElementExtractionSetting  = new EventCategory(7, nameof(ElementExtractionSetting));
        public static EventCategory PropertyExtractionSetting = new EventCategory(8, nameof(PropertyExtractionSetting));
    }
}
