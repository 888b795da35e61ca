using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Share.Domain;
using Jil;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.CategoryComparisonFilterAggregate
{
    /// <summary>
    /// Aggregate holding, per draft, type key and property category, whether properties of the
    /// category are compared. UniqueKey joins the type key and the category.
    /// </summary>
    public class CategoryComparisonFilter : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        public string Category { get; private set; }
        public bool IsEnabled { get; private set; }
        public string UniqueKey => MakeUniqueKey(TypeKey, Category);

        public static string MakeUniqueKey(string typeKey, string category) => $"{typeKey}/{category}";

        protected CategoryComparisonFilter() { }
        protected CategoryComparisonFilter(Draft draft, string typeKey, string category, bool isEnabled)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;
            Category = category;
            IsEnabled = isEnabled;

            AddDomainEvent(new CategoryComparisonFilterCreated(draft, this));
        }

        /// <summary>
        /// Rejects a second filter for the same draft, type key and category before any edit
        /// begins.
        /// </summary>
        public static async Task<CategoryComparisonFilter> CreateNew(Draft draft, string typeKey, string category, bool isEnabled, DomainService.ConfigurationDomainService service)
        {
            if (await service.IsCategoryComparisonFilterExist(draft.Id, typeKey, category)) { throw new SettingDomainException("Category comparison filter is already exists."); }

            return CreateNewOnImport(draft, typeKey, category, isEnabled);
        }

        /// <summary>
        /// Import path: no duplicate check is made here.
        /// </summary>
        public static CategoryComparisonFilter CreateNewOnImport(Draft draft, string typeKey, string category, bool isEnabled)
        {
            return draft.TryEdit(draft.Id, () => new CategoryComparisonFilter(draft, typeKey, category, isEnabled));
        }

        public void Update(Draft draft, bool isEnabled)
        {
            draft.TryEdit(DraftId, () =>
            {
                IsEnabled = isEnabled;

                AddDomainEvent(new CategoryComparisonFilterUpdated(draft, this));
            });
        }

        /// <summary>
        /// Restores a state of the history; no event is raised.
        /// </summary>
        public void UndoRedo(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Rebuilds without raising any domain event, bound to the given draft.
        /// </summary>
        public static CategoryComparisonFilter FromSnapshot(Guid draftId, Snapshot snapshot)
        {
            return new CategoryComparisonFilter()
            {
                DraftId = draftId,
                TypeKey = snapshot.TypeKey,
                Category = snapshot.Category,
                IsEnabled = snapshot.IsEnabled,
            };
        }

        /// <summary>
        /// Serializable state carried by this aggregate's events, also used to rebuild it.
        /// </summary>
        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            public string Category { get; private set; }
            public string UniqueKey { get; private set; }
            public bool IsEnabled { get; private set; }

            Snapshot() { }
            public Snapshot(CategoryComparisonFilter filter)
            {
                TypeKey = filter.TypeKey;
                Category = filter.Category;
                UniqueKey = filter.UniqueKey;
                IsEnabled = filter.IsEnabled;
            }

            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
