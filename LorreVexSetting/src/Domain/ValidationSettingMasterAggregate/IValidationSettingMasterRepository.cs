/*
 * Contract to add, load by id and update validation setting masters; changes are saved through
 * UnitOfWork, and GetAsync may give null.
 */
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ValidationSettingMasterAggregate
{
    public interface IValidationSettingMasterRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ValidationSettingMaster Add(ValidationSettingMaster master);

        ValueTask<ValidationSettingMaster?> GetAsync(Guid id);

        void Update(ValidationSettingMaster master);
    }
}
