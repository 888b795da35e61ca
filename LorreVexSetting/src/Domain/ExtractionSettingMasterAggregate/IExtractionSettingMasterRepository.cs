/*
 * Persistence contract for extraction setting masters: Add registers a new master and GetAsync
 * loads one by id into a nullable result.
 */
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ExtractionSettingMasterAggregate
{
    public interface IExtractionSettingMasterRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ExtractionSettingMaster Add(ExtractionSettingMaster master);

        ValueTask<ExtractionSettingMaster?> GetAsync(Guid id);
    }
}
