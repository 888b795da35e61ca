using LorreVex.Setting.Infrastructure;
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.CategoryComparisonFilterAggregate
{
    public interface ICategoryComparisonFilterRepository
    {
        IUnitOfWork UnitOfWork { get; }

        CategoryComparisonFilter Add(CategoryComparisonFilter filter);

        /// <summary>
        /// The draft's newest state of the filter, its base versions included; null when there is
        /// none.
        /// </summary>
        Task<CategoryComparisonFilter?> Find(Guid draftId, string typeKey, string category);

        /// <summary>
        /// The same lookup by the filter's unique key.
        /// </summary>
        Task<CategoryComparisonFilter?> Find(Guid draftId, string uniqueKey);

        void Update(CategoryComparisonFilter filter);

        /// <summary>
        /// Records the state reached by undoing or redoing the event as the draft's snapshot at the
        /// given revision, so reads follow the step.
        /// </summary>
        void UndoRedo(CategoryComparisonFilter filter, EventEntity eventEntity, int revision);
    }
}
