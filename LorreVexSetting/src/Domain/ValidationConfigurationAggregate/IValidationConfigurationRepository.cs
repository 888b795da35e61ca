/*
 * Contract to add, load by id and update validation configurations; changes are saved through
 * UnitOfWork, and GetAsync may give null.
 */
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ValidationConfigurationAggregate
{
    public interface IValidationConfigurationRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ValidationConfiguration Add(ValidationConfiguration configration);

        ValueTask<ValidationConfiguration?> GetAsync(Guid id);

        void Update(ValidationConfiguration configuration);
    }
}
