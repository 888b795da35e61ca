using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.LogicAggregate
{
    public interface ILogicRepository
    {
        IUnitOfWork UnitOfWork { get; }

        /// <summary>
        /// Null when no logic has the id.
        /// </summary>
        ValueTask<Logic?> GetAsync(Guid id);
    }
}
