using LorreVex.Setting.Domain.CustomizeUtilityAggregate;
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Setting.Domain.ParameterFileAggregate;
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Setting.Domain.SimpleGroupingLogicAggregate;
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.Infrastructure
{
    /// <summary>
    /// The setting database. The settings of a draft (type, mapping, grouping, comparing and
    /// extraction settings, category filters) are not rows of their own: saving writes each domain
    /// event they raise as an Events row and their state as a row of the snapshot table of their
    /// category, which the repositories and queries read back.
    /// </summary>
    public class SettingContext : DbContext, IUnitOfWork
    {
        /// <summary>
        /// Snapshot table of each event category that has one.
        /// </summary>
        private static readonly Dictionary<EventCategory, string> SnapshotTables = new Dictionary<EventCategory, string>
        {
            [EventCategory.ElementTypeSetting] = "ElementTypeSettingSnapshots",
            [EventCategory.ElementExtractionSetting] = "ElementExtractionSettingSnapshots",
            [EventCategory.MappingSetting] = "MappingSettingSnapshots",
            [EventCategory.GroupingSetting] = "GroupingSettingSnapshots",
            [EventCategory.ComparingSetting] = "ComparingSettingSnapshots",
            [EventCategory.PropertyExtractionSetting] = "PropertyExtractionSettingSnapshots",
            [EventCategory.CategoryComparisonFilter] = "CategoryComparisonFilterSnapshots",
        };

        private readonly List<Entity> _stagedAggregates = new List<Entity>();

        public SettingContext(DbContextOptions<SettingContext> options)
            : base(options)
        {
        }

        public DbSet<Draft> Drafts { get; set; }
        public DbSet<EventEntity> Events { get; set; }
        public DbSet<Logic> Logics { get; set; }
        public DbSet<SimpleGroupingLogic> SimpleGroupingLogics { get; set; }
        public DbSet<ElementType> ElementTypes { get; set; }
        public DbSet<ValidationConfiguration> ValidationConfigurations { get; set; }
        public DbSet<ValidationSettingMaster> ValidationSettingMasters { get; set; }
        public DbSet<ExtractionSettingMaster> ExtractionSettingMasters { get; set; }
        public DbSet<CustomizeUtilityMaster> CustomizeUtilityMasters { get; set; }
        public DbSet<CustomizeUtility> CustomizeUtilities { get; set; }
        public DbSet<ParameterFileMaster> ParameterFileMasters { get; set; }
        public DbSet<ParameterFile> ParameterFiles { get; set; }

        /// <summary>
        /// Keeps an aggregate that is not a row of its own, so the next save writes its events.
        /// </summary>
        public void Stage(Entity aggregate)
        {
            if (!_stagedAggregates.Contains(aggregate))
            {
                _stagedAggregates.Add(aggregate);
            }
        }

        /// <summary>
        /// Writes the state of a setting at a revision of a draft; a second write for the same
        /// setting and revision replaces the first.
        /// </summary>
        public void WriteSnapshot(EventCategory category, Guid draftId, int revision, string elementType, string property, string uniqueKey, string snapshot)
        {
            var table = SnapshotTables[category];
            var set = Set<SettingSnapshotEntity>(table);
            Expression<Func<SettingSnapshotEntity, bool>> same = x => x.DraftId == draftId && x.Revision == revision
                && x.ElementType == elementType && x.Property == property && x.UniqueKey == uniqueKey;

            // Every snapshot table shares the class, so tracked rows are told apart by their table.
            var row = ChangeTracker.Entries<SettingSnapshotEntity>().Where(x => x.Metadata.Name == table).Select(x => x.Entity).FirstOrDefault(same.Compile())
                ?? set.FirstOrDefault(same);
            if (row == null)
            {
                set.Add(new SettingSnapshotEntity
                {
                    DraftId = draftId,
                    Revision = revision,
                    ElementType = elementType,
                    Property = property,
                    UniqueKey = uniqueKey,
                    Snapshot = snapshot,
                });
            }
            else
            {
                row.Snapshot = snapshot;
            }
        }

        /// <summary>
        /// Writes the domain events of the tracked entities and of the staged aggregates, each as an
        /// Events row and, for a setting, as its snapshot at the revision being edited (the draft's
        /// revision plus one), then saves. A draft's current sequence moves to its newest event; the
        /// events it had undone are dropped first, so they can no longer be redone.
        /// </summary>
        public async Task<bool> SaveEntitiesAsync(CancellationToken cancellationToken = default)
        {
            var aggregates = ChangeTracker.Entries<Entity>().Select(x => x.Entity).Concat(_stagedAggregates).Distinct().ToList();
            var domainEvents = aggregates.SelectMany(x => x.DomainEvents).OfType<IConfigurationDomainEvent>().OrderBy(x => x.Sequence).ToList();
            aggregates.ForEach(x => x.ClearDomainEvents());
            _stagedAggregates.Clear();

            foreach (var draft in domainEvents.Select(x => Drafts.Local.FirstOrDefault(d => d.Id == x.DraftId)).Where(x => x != null).Distinct())
            {
                Events.RemoveRange(Events.Where(x => x.DraftId == draft.Id && x.Sequence > draft.CurrentSequence));
            }

            foreach (var domainEvent in domainEvents)
            {
                Events.Add(new EventEntity(domainEvent));
                if (SnapshotTables.ContainsKey(domainEvent.Category))
                {
                    WriteSnapshot(domainEvent.Category, domainEvent.DraftId, domainEvent.BaseRevision + 1,
                        domainEvent.ElementType, domainEvent.Property, domainEvent.UniqueKey, domainEvent.Data.Serialize());
                }

                if (Drafts.Local.FirstOrDefault(x => x.Id == domainEvent.DraftId) is Draft draft)
                {
                    draft.CurrentSequence = domainEvent.Sequence;
                }
            }

            await SaveChangesAsync(cancellationToken);
            return true;
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // A text column may be empty (null) whatever the annotation of its property says.
            configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
            configurationBuilder.Properties<DraftState>().HaveConversion<EnumerationConverter<DraftState>>();
            configurationBuilder.Properties<LogicCategory>().HaveConversion<EnumerationConverter<LogicCategory>>();
            configurationBuilder.Properties<ValueType>().HaveConversion<EnumerationConverter<ValueType>>();
            configurationBuilder.Properties<ParameterType>().HaveConversion<EnumerationConverter<ParameterType>>();
            configurationBuilder.Properties<GroupingLogicType>().HaveConversion<EnumerationConverter<GroupingLogicType>>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<EventEntity>().HasIndex(x => new { x.DraftId, x.Sequence });

            modelBuilder.Entity<Logic>().OwnsMany(x => x.Parameters, p => MapOwnedRows(p, "LogicParameters"));

            modelBuilder.Entity<SimpleGroupingLogic>().OwnsMany(x => x.Parameters, p =>
            {
                MapOwnedRows(p, "SimpleGroupingLogicParameters");
                p.OwnsMany(x => x.MappingTarget, t => MapOwnedRows(t, "SimpleGroupingLogicParameterMappingTargets"));
            });

            modelBuilder.Entity<ElementType>(e =>
            {
                e.Property(x => x.Key).HasConversion(x => x.Value, x => new ElementTypeKey(x));
                e.HasIndex(x => x.Key).IsUnique();
                e.OwnsMany(x => x.Properties, p => MapOwnedRows(p, "ElementTypeProperties"));
            });

            MapVersions<ValidationSettingMaster>(modelBuilder, "ValidationSettingVersions", "ValidationSettingMasterId");
            MapVersions<ExtractionSettingMaster>(modelBuilder, "ExtractionSettingVersions", "ExtractionSettingMasterId");
            MapVersions<CustomizeUtilityMaster>(modelBuilder, "CustomizeUtilityVersions", "CustomizeUtilityMasterId");
            MapVersions<ParameterFileMaster>(modelBuilder, "ParameterFileVersions", "ParameterFileMasterId");

            foreach (var table in SnapshotTables.Values)
            {
                modelBuilder.SharedTypeEntity<SettingSnapshotEntity>(table, e =>
                {
                    e.ToTable(table);
                    e.HasIndex(x => new { x.DraftId, x.Revision });
                });
            }
        }

        /// <summary>
        /// Rows of an owned collection get a key of their own, numbered by the database.
        /// </summary>
        private static void MapOwnedRows<TOwner, TOwned>(OwnedNavigationBuilder<TOwner, TOwned> builder, string table)
            where TOwner : class where TOwned : class
        {
            builder.ToTable(table);
            builder.Property<int>("Id");
            builder.HasKey("Id");
        }

        private static void MapVersions<TMaster>(ModelBuilder modelBuilder, string table, string masterIdColumn)
            where TMaster : Domain.Common.VersionedMaster
        {
            modelBuilder.Entity<TMaster>().OwnsMany(x => x.Versions, v =>
            {
                v.ToTable(table);
                v.WithOwner().HasForeignKey(masterIdColumn);
                v.HasKey(masterIdColumn, nameof(Domain.Common.MasterVersion.Version));
            });
        }

        /// <summary>
        /// Stores an enumeration by its id.
        /// </summary>
        private class EnumerationConverter<T> : ValueConverter<T, int> where T : Enumeration
        {
            public EnumerationConverter()
                : base(x => x.Id, x => Enumeration.FromValue<T>(x))
            {
            }
        }
    }
}
