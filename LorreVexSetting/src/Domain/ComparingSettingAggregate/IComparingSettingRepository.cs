using LorreVex.Setting.Infrastructure;
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ComparingSettingAggregate
{
    public interface IComparingSettingRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ComparingSetting Add(ComparingSetting setting);

        /// <summary>
        /// The draft's newest state of the setting, its base versions included; null when there is
        /// none.
        /// </summary>
        Task<ComparingSetting?> Find(Guid draftId, string typeKey, string propertyKey);

        void Update(ComparingSetting setting);

        /// <summary>
        /// Records the state reached by undoing or redoing the event as the draft's snapshot at the
        /// given revision, so reads follow the step.
        /// </summary>
        void UndoRedo(ComparingSetting setting, EventEntity eventEntity, int revision);
    }
}
