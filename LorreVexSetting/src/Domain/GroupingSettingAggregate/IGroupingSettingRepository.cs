using LorreVex.Setting.Infrastructure;
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.GroupingSettingAggregate
{
    public interface IGroupingSettingRepository
    {
        IUnitOfWork UnitOfWork { get; }

        GroupingSetting Add(GroupingSetting setting);

        /// <summary>
        /// The draft's newest state of the setting, its base versions included; null when there is
        /// none.
        /// </summary>
        Task<GroupingSetting?> Find(Guid draftId, string typeKey, string propertyKey);

        void Update(GroupingSetting setting);

        /// <summary>
        /// Records the state reached by undoing or redoing the event as the draft's snapshot at the
        /// given revision, so reads follow the step.
        /// </summary>
        void UndoRedo(GroupingSetting setting, EventEntity eventEntity, int revision);
    }
}
