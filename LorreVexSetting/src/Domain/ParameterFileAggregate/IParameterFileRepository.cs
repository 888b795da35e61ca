using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ParameterFileAggregate
{
    public interface IParameterFileRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ParameterFile Add(ParameterFile parameterFile);

        /// <summary>
        /// Null when the draft holds no file.
        /// </summary>
        Task<ParameterFile?> FindByDraftId(Guid draftId);
    }
}
