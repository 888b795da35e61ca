/*
 * Carries a ComparingSetting's Snapshot after Update set the execution type and applied the new
 * logic data, so the payload holds both new values. Its ExecutionType can be any of the three ids,
 * 1 to 3, unlike the Enabled and Disabled events.
 */
using LorreVex.Setting.Domain.DomainEvent;
using System;

namespace LorreVex.Setting.Domain.ComparingSettingAggregate
{
    /// <summary>
    /// Event recording a change of the execution type or logic, with the whole setting as payload.
    /// </summary>
    public class ComparingSettingUpdated : IConfigurationDomainEvent
    {
        public static readonly EventCategory EventCategory = EventCategory.ComparingSetting;
        public static readonly ComparingSettingDomainEventType EventType = ComparingSettingDomainEventType.Updated;

        public ComparingSettingUpdated(LorreVex.Setting.Domain.DraftAggregate.Draft draft, ComparingSetting setting)
        {
            // Taking the snapshot once makes ElementType, Property and the payload describe the
            // same moment.
            var snapshot = setting.MakeSnapshot();
            Header       = new ConfigurationDomainEventHeader(draft, EventCategory, EventType.Id);
            ConcreteData = snapshot;
            ElementType = snapshot.TypeKey;
            Property    = snapshot.PropertyKey;
        }

        public ConfigurationDomainEventHeader Header { get; }
        public ComparingSetting.Snapshot ConcreteData { get; }

        public Guid               MasterId => Header.MasterId;
        public Guid               DraftId => Header.DraftId;
        public int                BaseRevision => Header.BaseRevision;
        public int                Sequence => Header.Sequence;
        public EventCategory      Category => EventCategory;
        /// <summary>
        /// Always 2, the id of ComparingSettingDomainEventType.Updated.
        /// </summary>
        public int                EventTypeId => EventType.Id;
        public string             ElementType { get; }
        public string             Property { get; }
        public IDomainEventData   Data => ConcreteData;
    }
}
