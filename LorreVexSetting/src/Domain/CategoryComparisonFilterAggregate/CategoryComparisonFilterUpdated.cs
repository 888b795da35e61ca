/*
 * Carries a CategoryComparisonFilter's state after Update changed IsEnabled. It is raised inside
 * the draft edit, after the new flag is set, so its Snapshot holds the new value. It shares its
 * category with the creation event and differs from it only in EventTypeId.
 */
using LorreVex.Setting.Domain.DomainEvent;
using System;

namespace LorreVex.Setting.Domain.CategoryComparisonFilterAggregate
{
    /// <summary>
    /// Event recording a change of the enabled flag, with the whole setting as payload.
    /// </summary>
    public class CategoryComparisonFilterUpdated : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.CategoryComparisonFilter;
        public static readonly CategoryComparisonFilterDomainEventType EventType = CategoryComparisonFilterDomainEventType.Updated;

        public CategoryComparisonFilterUpdated(LorreVex.Setting.Domain.DraftAggregate.Draft draft, CategoryComparisonFilter setting)
        {
            // The Snapshot copies the filter's fields, so a later UndoRedo on the filter leaves
            // this event's payload, ElementType and UniqueKey as they were.
            var snapshot = setting.MakeSnapshot();
            Header       = new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id);
            ConcreteData = snapshot;
            ElementType = snapshot.TypeKey;
            UniqueKey   = snapshot.UniqueKey;
        }

        public ConfigurationDomainEventHeader Header { get; }
        public CategoryComparisonFilter.Snapshot ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        /// <summary>
        /// Always 2, the id of CategoryComparisonFilterDomainEventType.Updated.
        /// </summary>
        public int                EventTypeId => EventType.Id;
        public string             ElementType { get; }
        public string             UniqueKey { get; }
        public IDomainEventData   Data => ConcreteData;
    }
}
