using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using LorreVex.Report.Domain.ComparableModel.InstanceAggregate;
using LorreVex.Report.Domain.ComparableModel.ModelAggregate;
using LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;
using LorreVex.Report.Domain.Compare.ComponentResultAggregate;
using LorreVex.Report.Domain.Compare.ElementResultAggregate;
using LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;
using LorreVex.Report.Domain.Compare.InstanceResultAggregate;
using LorreVex.Report.Domain.Compare.IntegratedResultAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.ElementTypeSettingAggregate;
using LorreVex.Report.Domain.Information.ExecutionPropertyAggregate;
using LorreVex.Report.Domain.Information.ValidationSettingAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Report.Domain.Mapping.ElementPairAggregate;
using LorreVex.Report.Domain.Mapping.GroupingResultAggregate;
using LorreVex.Report.Domain.Mapping.InstancePairAggregate;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;
using LorreVex.Share.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LorreVex.Report.Infrastructure;

/// <summary>
/// The report database. The comparison data of a configurator file is written by
/// DbContextBulkExtentions straight to the tables, so every mapped property has a CLR property of
/// its own (owned rows carry their own Id) and the aggregates refer to each other by id columns,
/// not by foreign keys. Value types are stored as text, enumerations by their id. The summary
/// tables that the queries build (SqliteConfiguratorFileQueries.CreateQueryModel) are not mapped
/// here: the InitialCreate migration creates them.
/// </summary>
public class ReportContext : DbContext, IUnitOfWork
{
    public ReportContext(DbContextOptions<ReportContext> options)
        : base(options)
    {
    }

    public DbSet<PreviewMaster> PreviewMasters { get; set; }
    public DbSet<ConfiguratorFile> ConfiguratorFiles { get; set; }
    public DbSet<Model> Models { get; set; }
    public DbSet<Component> Components { get; set; }
    public DbSet<Element> Elements { get; set; }
    public DbSet<Instance> Instances { get; set; }
    public DbSet<ComponentPair> ComponentPairs { get; set; }
    public DbSet<ElementPair> ElementPairs { get; set; }
    public DbSet<InstancePair> InstancePairs { get; set; }
    public DbSet<GroupingResult> GroupingResults { get; set; }
    public DbSet<ComponentResult> ComponentResults { get; set; }
    public DbSet<ElementResult> ElementResults { get; set; }
    public DbSet<InstanceResult> InstanceResults { get; set; }
    public DbSet<GeomDiffResult> GeomDiffResults { get; set; }
    public DbSet<BrepAttrResult> BrepAttrResults { get; set; }
    public DbSet<IntegratedResult> IntegratedResults { get; set; }
    public DbSet<ElementTypeSetting> ElementTypeSettings { get; set; }
    public DbSet<ExecutionProperty> ExecutionProperties { get; set; }
    public DbSet<ValidationSetting> ValidationSettings { get; set; }

    public async Task<bool> SaveEntitiesAsync(CancellationToken cancellationToken = default)
    {
        await SaveChangesAsync(cancellationToken);
        return true;
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // A text column may be empty (null) whatever the annotation of its property says.
        configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
        configurationBuilder.Properties<Result>().HaveConversion<EnumerationConverter<Result>>();
        configurationBuilder.Properties<ComponentType>().HaveConversion<EnumerationConverter<ComponentType>>();
        configurationBuilder.Properties<ResultType>().HaveConversion<EnumerationConverter<ResultType>>();
        configurationBuilder.Properties<Point3D>().HaveConversion<TextConverter<Point3D>>();
        configurationBuilder.Properties<BoundingBox>().HaveConversion<TextConverter<BoundingBox>>();
        configurationBuilder.Properties<ReferencePlane>().HaveConversion<TextConverter<ReferencePlane>>();
        configurationBuilder.Properties<InstanceMatrix>().HaveConversion<TextConverter<InstanceMatrix>>();
        configurationBuilder.Properties<List<string>>().HaveConversion<ListConverter<string>, ListComparer<string>>();
        configurationBuilder.Properties<List<double>>().HaveConversion<ListConverter<double>, ListComparer<double>>();
        configurationBuilder.Properties<List<Guid>>().HaveConversion<GuidListConverter, ListComparer<Guid>>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<PreviewMaster>().OwnsMany(x => x.Previews, p =>
        {
            p.ToTable("Previews");
            p.Property<int>("Id");
            p.HasKey("Id");
        });
        modelBuilder.Entity<Element>().OwnsMany(x => x.Properties, p => MapOwnedRows(p, "ElementProperties"));
        modelBuilder.Entity<Instance>().OwnsMany(x => x.Properties, p => MapOwnedRows(p, "InstanceProperties"));
        modelBuilder.Entity<GroupingResult>().OwnsMany(x => x.CandidatePairs, p => MapOwnedRows(p, "GroupingResultCandidatePairs"));
        modelBuilder.Entity<ElementResult>().OwnsMany(x => x.PropertyResults, p => MapOwnedRows(p, "ElementPropertyResults"));
        modelBuilder.Entity<InstanceResult>().OwnsMany(x => x.PropertyResults, p => MapOwnedRows(p, "InstancePropertyResults"));

        // Each side of a result is a row of a table of its own, keyed by the result's id: the
        // bulk insert writes an owned object with a command of its own.
        modelBuilder.Entity<GeomDiffResult>(e =>
        {
            e.OwnsOne(x => x.FirstProperty, p => p.ToTable("GeomDiffFirstProperties"));
            e.OwnsOne(x => x.SecondProperty, p => p.ToTable("GeomDiffSecondProperties"));
            e.OwnsOne(x => x.CommonProperty, p => p.ToTable("GeomDiffCommonProperties"));
        });
        modelBuilder.Entity<BrepAttrResult>(e =>
        {
            e.OwnsOne(x => x.FirstProperty, p => p.ToTable("BrepAttrFirstProperties"));
            e.OwnsOne(x => x.SecondProperty, p => p.ToTable("BrepAttrSecondProperties"));
        });
    }

    /// <summary>
    /// Rows of an owned collection are keyed by their own Id and linked to the owner by
    /// "{Owner}Id".
    /// </summary>
    private static void MapOwnedRows<TOwner, TOwned>(OwnedNavigationBuilder<TOwner, TOwned> builder, string table)
        where TOwner : class where TOwned : class
    {
        builder.ToTable(table);
        builder.HasKey("Id");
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

    /// <summary>
    /// Stores a value type as the text its ToString writes and its static Parse reads.
    /// </summary>
    private class TextConverter<T> : ValueConverter<T, string> where T : class
    {
        private static readonly Func<string, T> Parse =
            (Func<string, T>)Delegate.CreateDelegate(typeof(Func<string, T>), typeof(T).GetMethod("Parse", new[] { typeof(string) })!);

        public TextConverter()
            : base(x => x.ToString()!, x => Parse(x))
        {
        }
    }

    /// <summary>
    /// Stores a list as a JSON array.
    /// </summary>
    private class ListConverter<T> : ValueConverter<List<T>, string>
    {
        public ListConverter()
            : base(x => SerializeFuncs.StringFrom(x), x => System.Text.Json.JsonSerializer.Deserialize<List<T>>(x, (System.Text.Json.JsonSerializerOptions?)null)!)
        {
        }
    }

    /// <summary>
    /// Lists are equal when their items are, in order.
    /// </summary>
    private class ListComparer<T> : ValueComparer<List<T>>
    {
        public ListComparer()
            : base((x, y) => x == null ? y == null : y != null && x.SequenceEqual(y), x => x == null ? 0 : x.Count, x => x == null ? null : x.ToList())
        {
        }
    }

    /// <summary>
    /// Stores a list of ids as a JSON array of upper-case ids, the form the id columns have.
    /// </summary>
    private class GuidListConverter : ValueConverter<List<Guid>, string>
    {
        public GuidListConverter()
            : base(x => SerializeFuncs.StringFrom(x.Select(id => id.ToString().ToUpper())), x => SerializeFuncs.StringArrayFrom(x).Select(Guid.Parse).ToList())
        {
        }
    }
}
