/*
 * Builds the event raised when a property extraction setting is created. The constructor snapshots
 * the setting and builds a header from the draft, the PropertyExtractionSetting category and the
 * Created type id. It then copies the snapshot's type and property keys. Draft-related members
 * read through the header, and Category and EventTypeId come from static fields shared by every
 * instance.
 */
using LorreVex.Setting.Domain.DomainEvent;
using System;

namespace LorreVex.Setting.Domain.PropertyExtractionSettingAggregate
{
    /// <summary>
    /// Event recording creation of a property extraction setting, with the whole setting as payload.
    /// </summary>
    public class PropertyExtractionSettingCreated : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.PropertyExtractionSetting;
        public static readonly PropertyExtractionSettingDomainEventType EventType = PropertyExtractionSettingDomainEventType.Created;

        public PropertyExtractionSettingCreated(LorreVex.Setting.Domain.DraftAggregate.Draft draft, PropertyExtractionSetting setting)
        {
            // The snapshot is taken when the event is built, so it carries the extraction logic as
            // it stands after the setting's constructor applied the logic data.
            var snapshot = setting.MakeSnapshot();
            Header       = new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id);
            ConcreteData = snapshot;
            ElementType = snapshot.TypeKey;
            Property    = snapshot.PropertyKey;
        }

        public ConfigurationDomainEventHeader Header { get; }
        public PropertyExtractionSetting.Snapshot ConcreteData { get; }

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
