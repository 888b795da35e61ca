using LorreVex.Setting.Infrastructure;
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ElementTypeSettingAggregate
{
    public interface IElementTypeSettingRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ElementTypeSetting Add(ElementTypeSetting setting);

        /// <summary>
        /// The draft's newest state of the setting, its base versions included; null when there is
        /// none.
        /// </summary>
        Task<ElementTypeSetting?> Find(Guid draftId, string typeKey);

        void Update(ElementTypeSetting setting);

        /// <summary>
        /// Records the state reached by undoing or redoing the event as the draft's snapshot at the
        /// given revision, so reads follow the step.
        /// </summary>
        void UndoRedo(ElementTypeSetting setting, EventEntity eventEntity, int revision);
    }
}
