/*
 * Event raised by ElementTypeSetting.Update after the execution type changes. Its payload is a
 * snapshot taken when the event is built, so it holds the new value. The header gives it a draft
 * sequence, and ElementType exposes the type key.
 */
using LorreVex.Setting.Domain.DomainEvent;
using System;

namespace LorreVex.Setting.Domain.ElementTypeSettingAggregate
{
    /// <summary>
    /// Event recording a change of the execution type, with the whole setting as payload.
    /// </summary>
    public class ElementTypeSettingUpdated : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.ElementTypeSetting;
        /// <summary>
        /// Event type 2 within category 2 distinguishes this event from the Created event of the
        /// same setting.
        /// </summary>
        public static readonly ElementTypeSettingDomainEventType EventType = ElementTypeSettingDomainEventType.Updated;

        public ElementTypeSettingUpdated(LorreVex.Setting.Domain.DraftAggregate.Draft draft, ElementTypeSetting setting)
        {
            // The snapshot is taken here, inside Update's TryEdit callback, after ExecutionType
            // has been assigned.
            var snapshot = setting.MakeSnapshot();
            Header       = new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id);
            ConcreteData = snapshot;
            // Property and UniqueKey stay null, because element type settings are keyed by type
            // only.
            ElementType = snapshot.TypeKey;
        }

        public ConfigurationDomainEventHeader Header { get; }
        public ElementTypeSetting.Snapshot ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        public int                EventTypeId => EventType.Id;
        public string             ElementType { get; }
        public IDomainEventData   Data => ConcreteData;
    }
}
