using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.CustomizeUtilityAggregate
{
    public interface ICustomizeUtilityRepository
    {
        IUnitOfWork UnitOfWork { get; }

        CustomizeUtility Add(CustomizeUtility customizeUtility);

        /// <summary>
        /// Null when the draft holds no file.
        /// </summary>
        Task<CustomizeUtility?> FindByDraftId(Guid draftId);
    }
}
