/*
 * Domain event for a new revision of a Draft, with the revision number as its JSON payload. The
 * public constructor reads the draft's Revision at that moment, and CreateFromRecord rebuilds the
 * event from stored header fields and JSON. Both use the private constructor. Draft raises this
 * event just after increasing Revision, so NewRevision is the revision just opened.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Share.Domain;
using Jil;
using System;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    public class RevisionAdded: IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.Draft;
        public static readonly DraftDomainEventType EventType = DraftDomainEventType.RevisionAdded;

        RevisionAdded(ConfigurationDomainEventHeader header, RevisionAddedData data)
        {
            Header = header;
            ConcreteData = data;
        }

        /// <summary>
        /// Read after Draft has increased Revision, so a draft moving on from revision 0 records
        /// NewRevision 1.
        /// </summary>
        public RevisionAdded(Draft draft) : this(new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id), new RevisionAddedData() { NewRevision = draft.Revision })
        {
        }

        public ConfigurationDomainEventHeader Header { get; }
        public RevisionAddedData ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        public int                EventTypeId => EventType.Id;
        public IDomainEventData   Data => ConcreteData;


        /// <summary>
        /// Rebuilds from stored values with no Draft involved, so NewRevision comes only from the
        /// JSON.
        /// </summary>
        public static RevisionAdded CreateFromRecord(Guid masterId, Guid draftId, int baseRevision, int sequence, string json)
        {
            return new RevisionAdded(
                new ConfigurationDomainEventHeader(masterId, draftId, baseRevision, sequence, EventCategory.Id, EventType.Id),
                RevisionAddedData.Deserialize(json));
        }
    }

    public class RevisionAddedData: IDomainEventData
    {
        public int NewRevision { get; set; }

        public string Serialize() => JSON.Serialize<RevisionAddedData>(this);
        public static RevisionAddedData Deserialize(string json) => JSON.Deserialize<RevisionAddedData>(json);
    }
}
