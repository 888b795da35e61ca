/*
 * Domain event for any change of a Draft's State, with the entered state's integer id as its JSON
 * payload. It is built either from a live Draft, reading the state at that moment, or by
 * CreateFromRecord from stored header fields and JSON. Both paths end in the private constructor.
 * Draft sets State before raising this event, so the payload holds the state being entered.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Share.Domain;
using Jil;
using System;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    public class DraftStateChanged: IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.Draft;
        public static readonly DraftDomainEventType EventType = DraftDomainEventType.StateChanged;

        DraftStateChanged(ConfigurationDomainEventHeader header, DraftStateChangedData data)
        {
            Header = header;
            ConcreteData = data;
        }

        /// <summary>
        /// Stores State.Id rather than the DraftState object, so the payload is a plain number such
        /// as 3 for OnEdit.
        /// </summary>
        public DraftStateChanged(Draft draft) : this(new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id), new DraftStateChangedData() { State = draft.State.Id })
        {
        }

        public ConfigurationDomainEventHeader Header { get; }
        public DraftStateChangedData ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        public int                EventTypeId => EventType.Id;
        public IDomainEventData   Data => ConcreteData;


        /// <summary>
        /// Rebuilds with the stored ids and sequence, not from a live Draft.
        /// </summary>
        public static DraftStateChanged CreateFromRecord(Guid masterId, Guid draftId, int baseRevision, int sequence, string json)
        {
            return new DraftStateChanged(
                new ConfigurationDomainEventHeader(masterId, draftId, baseRevision, sequence, EventCategory.Id, EventType.Id),
                DraftStateChangedData.Deserialize(json));
        }
    }

    public class DraftStateChangedData: IDomainEventData
    {
        /// <summary>
        /// Id of the state entered, 1 to 4 for the defined states.
        /// </summary>
        public int State { get; set; }

        public string Serialize() => JSON.Serialize<DraftStateChangedData>(this);
        public static DraftStateChangedData Deserialize(string json) => JSON.Deserialize<DraftStateChangedData>(json);
    }
}
