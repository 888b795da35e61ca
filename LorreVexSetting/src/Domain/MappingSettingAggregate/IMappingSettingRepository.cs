using LorreVex.Setting.Infrastructure;
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.MappingSettingAggregate
{
    public interface IMappingSettingRepository
    {
        IUnitOfWork UnitOfWork { get; }

        MappingSetting Add(MappingSetting setting);

        /// <summary>
        /// The draft's newest state of the setting, its base versions included; null when there is
        /// none.
        /// </summary>
        Task<MappingSetting?> Find(Guid draftId, string typeKey, string propertyKey);

        void Update(MappingSetting setting);

        /// <summary>
        /// Records the state reached by undoing or redoing the event as the draft's snapshot at the
        /// given revision, so reads follow the step.
        /// </summary>
        void UndoRedo(MappingSetting setting, EventEntity eventEntity, int revision);
    }
}
