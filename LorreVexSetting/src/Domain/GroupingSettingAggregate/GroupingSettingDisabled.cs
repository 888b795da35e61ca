/*
 * Builds the event raised when a grouping setting is disabled. The constructor snapshots the
 * setting and builds a header from the draft, this class's category and the Disabled type id. It
 * then copies the snapshot's type and property keys. MasterId, DraftId, BaseRevision and Sequence
 * read through the header. Category and EventTypeId come from static fields, so they are the same
 * for every instance.
 */
using LorreVex.Setting.Domain.DomainEvent;
using System;

namespace LorreVex.Setting.Domain.GroupingSettingAggregate
{
    /// <summary>
    /// Event recording disabling of a grouping setting, with the whole setting as payload.
    /// </summary>
    public class GroupingSettingDisabled : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.GroupingSetting;
        /// <summary>
        /// Id 3 of GroupingSettingDomainEventType; this field alone sets the class apart from
        /// GroupingSettingEnabled.
        /// </summary>
        public static readonly GroupingSettingDomainEventType EventType = GroupingSettingDomainEventType.Disabled;

        public GroupingSettingDisabled(LorreVex.Setting.Domain.DraftAggregate.Draft draft, GroupingSetting setting)
        {
            var snapshot = setting.MakeSnapshot();
            Header       = new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id);
            ConcreteData = snapshot;
            ElementType = snapshot.TypeKey;
            Property    = snapshot.PropertyKey;
        }

        public ConfigurationDomainEventHeader Header { get; }
        public GroupingSetting.Snapshot ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        public int                EventTypeId => EventType.Id;
        public string             ElementType { get; }
        public string             Property { get; }
        public IDomainEventData   Data => ConcreteData;
    }
}
