using System;

namespace LorreVex.Setting.Domain.DomainEvent
{
    /// <summary>
    /// An event raised on a draft or on one of its settings; saving writes it as an Events row with
    /// the sequence its header carries.
    /// </summary>
    public interface IConfigurationDomainEvent
    {
        ConfigurationDomainEventHeader Header { get; }

        Guid             MasterId { get; }
        Guid             DraftId { get; }
        int              BaseRevision { get; }
        int              Sequence { get; }
        EventCategory    Category { get; }
        int              EventTypeId { get; }
        IDomainEventData Data { get; }

        /// <summary>
        /// Element type key of a setting event; null for draft events.
        /// </summary>
        string ElementType => null;

        /// <summary>
        /// Property key of a property setting event; null otherwise.
        /// </summary>
        string Property => null;

        /// <summary>
        /// Key of a setting identified by one unique key; null otherwise.
        /// </summary>
        string UniqueKey => null;
    }
}
