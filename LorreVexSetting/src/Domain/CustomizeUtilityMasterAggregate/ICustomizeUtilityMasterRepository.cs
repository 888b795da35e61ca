/*
 * Persistence contract for customize utility masters: Add registers a new master and GetAsync
 * loads one by id into a nullable result.
 */
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate
{
    public interface ICustomizeUtilityMasterRepository
    {
        IUnitOfWork UnitOfWork { get; }

        CustomizeUtilityMaster Add(CustomizeUtilityMaster master);

        ValueTask<CustomizeUtilityMaster?> GetAsync(Guid id);
    }
}
