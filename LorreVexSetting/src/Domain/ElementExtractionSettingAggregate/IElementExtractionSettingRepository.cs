using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ElementExtractionSettingAggregate
{
    public interface IElementExtractionSettingRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ElementExtractionSetting Add(ElementExtractionSetting setting);

        /// <summary>
        /// The draft's newest state of the setting, its base versions included; null when there is
        /// none.
        /// </summary>
        Task<ElementExtractionSetting?> Find(Guid draftId, string typeKey);
    }
}
