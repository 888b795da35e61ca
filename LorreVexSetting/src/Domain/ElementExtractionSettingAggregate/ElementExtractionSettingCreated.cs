/*
 * Domain event raised when an element extraction setting is created, carrying a full Snapshot of
 * it as its JSON payload. The public constructor builds the header from the draft and snapshots
 * the setting, while CreateFromRecord rebuilds the event from stored header fields and the JSON
 * text. Both go through the private constructor. ElementType is copied from the snapshot's TypeKey
 * so that readers can filter events by type key without touching the payload.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Share.Domain;
using System;

namespace LorreVex.Setting.Domain.ElementExtractionSettingAggregate
{
    public class ElementExtractionSettingCreated : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.ElementExtractionSetting;
        public static readonly ElementExtractionSettingDomainEventType EventType = ElementExtractionSettingDomainEventType.Created;

        ElementExtractionSettingCreated(ConfigurationDomainEventHeader header, ElementExtractionSetting.Snapshot snapshot)
        {
            Header      = header;
            ConcreteData = snapshot;
            // Set from the snapshot on both paths, so a rebuilt event has the same ElementType as
            // the one first raised.
            ElementType = snapshot.TypeKey;
        }

        /// <summary>
        /// The snapshot is taken when the event is built, so later changes to the setting do not
        /// show in it.
        /// </summary>
        public ElementExtractionSettingCreated(LorreVex.Setting.Domain.DraftAggregate.Draft draft, ElementExtractionSetting setting)
            :this(new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id), setting.MakeSnapshot())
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
        /// Here the type key comes only from the deserialized JSON.
        /// </summary>
        public static ElementExtractionSettingCreated CreateFromRecord(Guid masterId, Guid draftId, int baseRevision, int sequence, string json)
        {
            return new ElementExtractionSettingCreated(
                new ConfigurationDomainEventHeader(masterId, draftId, baseRevision, sequence, EventCategory.Id, EventType.Id),
                ElementExtractionSetting.Snapshot.Deserialize(json));
        }
    }
}
