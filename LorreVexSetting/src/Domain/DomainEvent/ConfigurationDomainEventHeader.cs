using LorreVex.Setting.Domain.DraftAggregate;
using System;

namespace LorreVex.Setting.Domain.DomainEvent
{
    /// <summary>
    /// Identifies an event within its draft's history: the live constructor takes the draft's next
    /// sequence and its revision at the moment the event is raised.
    /// </summary>
    public class ConfigurationDomainEventHeader
    {
        public ConfigurationDomainEventHeader(Draft draft, EventCategory category, int eventTypeId)
            : this(draft.MasterId, draft.Id, draft.Revision, draft.NextEventSequence(), category.Id, eventTypeId)
        {
        }

        public ConfigurationDomainEventHeader(Guid masterId, Guid draftId, int baseRevision, int sequence, int categoryId, int eventTypeId)
        {
            MasterId     = masterId;
            DraftId      = draftId;
            BaseRevision = baseRevision;
            Sequence     = sequence;
            CategoryId   = categoryId;
            EventTypeId  = eventTypeId;
        }

        public Guid MasterId { get; }
        public Guid DraftId { get; }
        public int  BaseRevision { get; }
        public int  Sequence { get; }
        public int  CategoryId { get; }
        public int  EventTypeId { get; }
    }
}
