using LorreVex.Setting.Domain.DomainEvent;
using System;

namespace LorreVex.Setting.Infrastructure
{
    /// <summary>
    /// A stored domain event: one row of Events, written when the aggregate that raised it is
    /// saved. Category and Type are the ids of EventCategory and of the category's event type.
    /// </summary>
    public class EventEntity
    {
        public long Id { get; private set; }
        public Guid MasterId { get; private set; }
        public Guid DraftId { get; private set; }
        public int BaseRevision { get; private set; }
        public int Sequence { get; private set; }
        public int Category { get; private set; }
        public int Type { get; private set; }
        public string ElementType { get; private set; }
        public string Property { get; private set; }
        public string UniqueKey { get; private set; }
        public string Data { get; private set; }

        protected EventEntity() { }
        public EventEntity(IConfigurationDomainEvent domainEvent)
        {
            MasterId = domainEvent.MasterId;
            DraftId = domainEvent.DraftId;
            BaseRevision = domainEvent.BaseRevision;
            Sequence = domainEvent.Sequence;
            Category = domainEvent.Category.Id;
            Type = domainEvent.EventTypeId;
            ElementType = domainEvent.ElementType;
            Property = domainEvent.Property;
            UniqueKey = domainEvent.UniqueKey;
            Data = domainEvent.Data.Serialize();
        }
    }

    /// <summary>
    /// One row of a snapshot table: the state of a setting at a revision of a draft, as the
    /// queries of SnapshotQuery read it. The same class maps every snapshot table.
    /// </summary>
    public class SettingSnapshotEntity
    {
        public long Id { get; set; }
        public Guid DraftId { get; set; }
        public int Revision { get; set; }
        public string ElementType { get; set; }
        public string Property { get; set; }
        public string UniqueKey { get; set; }
        public string Snapshot { get; set; }
    }
}
