/*
 * Contract for storing parameter file masters: Add returns the added master, and GetAsync yields a
 * nullable master for an id.
 */
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ParameterFileMasterAggregate
{
    public interface IParameterFileMasterRepository
    {
        IUnitOfWork UnitOfWork { get; }

        ParameterFileMaster Add(ParameterFileMaster master);

        ValueTask<ParameterFileMaster?> GetAsync(Guid id);
    }
}
