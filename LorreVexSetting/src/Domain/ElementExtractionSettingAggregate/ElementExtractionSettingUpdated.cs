/*
 * Domain event raised when an element extraction setting is updated, carrying a full Snapshot of
 * both logic settings after the update. It is built either from a draft and the live setting or by
 * CreateFromRecord from stored header fields and JSON, both through the private constructor.
 * ElementExtractionSetting.PlayBackDomainEvent matches these events by ElementType, which is
 * copied from the snapshot's TypeKey, and applies their snapshots in order.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Share.Domain;
using System;

namespace LorreVex.Setting.Domain.ElementExtractionSettingAggregate
{
    public class ElementExtractionSettingUpdated : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.ElementExtractionSetting;
        public static readonly ElementExtractionSettingDomainEventType EventType = ElementExtractionSettingDomainEventType.Updated;

        ElementExtractionSettingUpdated(ConfigurationDomainEventHeader header, ElementExtractionSetting.Snapshot snapshot)
        {
            Header = header;
            ConcreteData = snapshot;
            // Copying from the snapshot keeps ElementType equal to the payload's TypeKey, which
            // ApplySnapshot checks during playback.
            ElementType = snapshot.TypeKey;
        }

        public ElementExtractionSettingUpdated(LorreVex.Setting.Domain.DraftAggregate.Draft draft, ElementExtractionSetting setting)
            : this(new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id), setting.MakeSnapshot())
        {
        }

        public ConfigurationDomainEventHeader Header { get; }
        public ElementExtractionSetting.Snapshot ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        public int                EventTypeId => EventType.Id;
        public string             ElementType { get; }
        public IDomainEventData   Data => ConcreteData;


        /// <summary>
        /// Rebuilds from stored values, so playback gets the snapshot exactly as it was serialized.
        /// </summary>
        public static ElementExtractionSettingUpdated CreateFromRecord(Guid masterId, Guid draftId, int baseRevision, int sequence, string json)
        {
            return new ElementExtractionSettingUpdated(
                new ConfigurationDomainEventHeader(masterId, draftId, baseRevision, sequence, EventCategory.Id, EventType.Id),
                ElementExtractionSetting.Snapshot.Deserialize(json));
        }
    }
}
