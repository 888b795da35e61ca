/*
 * Domain event raised when a Draft is created, carrying the draft's BaseVersion as a JSON payload
 * written and read with Jil. The public constructor builds the header from a live Draft, while
 * CreateFromRecord rebuilds the same event from stored header fields and the JSON text. Both go
 * through the private constructor. The remaining properties forward to the header or to this
 * event's fixed category and type.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Share.Domain;
using Jil;
using System;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    public class DraftCreated: IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.Draft;
        /// <summary>
        /// Category and type are fixed per event class, and their ids go into every header this
        /// class builds.
        /// </summary>
        public static readonly DraftDomainEventType EventType = DraftDomainEventType.Created;

        DraftCreated(ConfigurationDomainEventHeader header, DraftCreatedData data)
        {
            Header = header;
            ConcreteData = data;
        }

        /// <summary>
        /// Reads BaseVersion when the event is built, so the payload keeps the value from the
        /// moment of creation.
        /// </summary>
        public DraftCreated(Draft draft):this(new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id), new DraftCreatedData(){ BaseVersion = draft.BaseVersion})
        {
        }

        public ConfigurationDomainEventHeader Header { get; }
        public DraftCreatedData ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        public int                EventTypeId => EventType.Id;
        public IDomainEventData   Data => ConcreteData;


        /// <summary>
        /// Rebuilds the event as it was stored, using the given ids and sequence instead of a live
        /// Draft.
        /// </summary>
        public static DraftCreated CreateFromRecord(Guid masterId, Guid draftId, int baseRevision, int sequence, string json)
        {
            return new DraftCreated(
                new ConfigurationDomainEventHeader(masterId, draftId, baseRevision, sequence, EventCategory.Id, EventType.Id),
                DraftCreatedData.Deserialize(json));
        }
    }

    /// <summary>
    /// Payload of DraftCreated; its one property is all that Serialize writes to JSON.
    /// </summary>
    public class DraftCreatedData: IDomainEventData
    {
        public int BaseVersion { get; set; }

        public string Serialize() => JSON.Serialize<DraftCreatedData>(this);
        public static DraftCreatedData Deserialize(string json) => JSON.Deserialize<DraftCreatedData>(json);
    }
}
