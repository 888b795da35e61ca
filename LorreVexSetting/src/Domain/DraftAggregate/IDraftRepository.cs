/*
 * Persistence contract for drafts: add one, load one by id into a nullable result, or update one.
 */
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    public interface IDraftRepository
    {
        IUnitOfWork UnitOfWork { get; }

        Draft Add(Draft draft);

        ValueTask<Draft?> GetAsync(Guid id);

        void Update(Draft draft);
    }
}
