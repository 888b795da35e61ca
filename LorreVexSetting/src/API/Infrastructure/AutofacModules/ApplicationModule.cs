/*
 * Autofac module that builds the settings service's object graph from one connection string.
 * Domain services are created fresh on each resolve. Repositories, Sqlite query classes, the
 * repository helper and every application handler live per lifetime scope, so within one scope
 * every handler asking for the same interface gets the same instance. Handlers are registered as
 * their own class, and Autofac fills their constructor parameters from the interface registrations
 * made earlier in Load. The constructor must receive the connection string before Load runs,
 * because the query lambdas read it from the module's property when they are invoked.
 */
using Autofac;
using LorreVex.Share.API.Queries;
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.API.Application.CustomizeTable;
using LorreVex.Setting.API.Application.CustomizeUtility;
using LorreVex.Setting.API.Application.ParameterFile;
using LorreVex.Setting.API.Application.ConfigurationFile;
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Setting.Domain.SimpleGroupingLogicAggregate;
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Setting.Domain.ElementExtractionSettingAggregate;
using LorreVex.Setting.Domain.PropertyExtractionSettingAggregate;
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Setting.Domain.CustomizeUtilityAggregate;
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Setting.Domain.ParameterFileAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Infrastructure.Repositories;

namespace LorreVex.Setting.API.Infrastructure.AutofacModules
{
    /// <summary>
    /// Registers domain services, repositories, Sqlite-backed queries and application handlers for
    /// the settings service.
    /// </summary>
    public class ApplicationModule : Autofac.Module
    {
        /// <summary>
        /// Read by the query and helper lambdas each time they resolve; it is get-only and set once
        /// in the constructor, so every resolve in one container sees the same value.
        /// </summary>
        public string QueriesConnectionString { get; }

        /// <summary>
        /// A null string is stored and passed on as is; nothing here checks it.
        /// </summary>
        public ApplicationModule(string queriesConnectionString)
        {
            this.QueriesConnectionString = queriesConnectionString;
            // This sets a static value, so the last ApplicationModule constructed decides the
            // connection string for every DbConnectionWrapper user in the process, not just for
            // this container.
            DbConnectionWrapper.ConnectionString = queriesConnectionString;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Domain
            builder.RegisterType<ElementTypeService>();
            // No lifetime is given, so Autofac's default applies: a new instance for each resolve,
            // registered only as its own class.
            builder.RegisterType<SimpleGroupingLogicService>();
            builder.RegisterType<ConfigurationDomainService>();

            // Infrastructure
            builder.RegisterType<ElementTypeRepository>()
                .As<IElementTypeRepository>().InstancePerLifetimeScope();
            // One repository per lifetime scope: two handlers resolved in the same scope work
            // through the same instance, and a new scope gets new ones.
            builder.RegisterType<LogicRepository>()
                .As<ILogicRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SimpleGroupingLogicRepository>()
                .As<ISimpleGroupingLogicRepository>().InstancePerLifetimeScope();
            builder.RegisterType<DraftRepository>()
                .As<IDraftRepository>().InstancePerLifetimeScope();

            builder.RegisterType<ValidationConfigurationRepository>()
                .As<IValidationConfigurationRepository>().InstancePerLifetimeScope();
            builder.RegisterType<ValidationSettingMasterRepository>()
                .As<IValidationSettingMasterRepository>().InstancePerLifetimeScope();

            builder.RegisterType<ElementTypeSettingRepository>()
                .As<IElementTypeSettingRepository>().InstancePerLifetimeScope();

            builder.RegisterType<MappingSettingRepository>()
                .As<IMappingSettingRepository>().InstancePerLifetimeScope();
            builder.RegisterType<GroupingSettingRepository>()
                .As<IGroupingSettingRepository>().InstancePerLifetimeScope();
            builder.RegisterType<ComparingSettingRepository>()
                .As<IComparingSettingRepository>().InstancePerLifetimeScope();

            builder.RegisterType<ExtractionSettingMasterRepository>()
                .As<IExtractionSettingMasterRepository>().InstancePerLifetimeScope();

            builder.RegisterType<ElementExtractionSettingRepository>()
                .As<IElementExtractionSettingRepository>().InstancePerLifetimeScope();
            builder.RegisterType<PropertyExtractionSettingRepository>()
                .As<IPropertyExtractionSettingRepository>().InstancePerLifetimeScope();

            builder.RegisterType<CustomizeUtilityMasterRepository>()
                .As<ICustomizeUtilityMasterRepository>().InstancePerLifetimeScope();
            builder.RegisterType<CustomizeUtilityRepository>()
                .As<ICustomizeUtilityRepository>().InstancePerLifetimeScope();

            builder.RegisterType<ParameterFileMasterRepository>()
                .As<IParameterFileMasterRepository>().InstancePerLifetimeScope();
            builder.RegisterType<ParameterFileRepository>()
                .As<IParameterFileRepository>().InstancePerLifetimeScope();

            // CategoryComparisonFilterHandler.ReadAndSave adds one filter to this repository for
            // each type and category entry in the reading note's CategoryFilters.
            builder.RegisterType<CategoryComparisonFilterRepository>()
                .As<ICategoryComparisonFilterRepository>().InstancePerLifetimeScope();

            builder.RegisterType<EventRepository>()
                .As<IEventRepository>().InstancePerLifetimeScope();

            // The query classes are built by lambda with the module's connection string rather
            // than resolved from the container, so they always use the same string as the
            // DbContext.
            builder.Register(c => new SqliteElementTypeQueries(QueriesConnectionString))
                .As<IElementTypeQueries>().InstancePerLifetimeScope();

            // The lambda ignores the component context, so these classes get nothing from the
            // container except the string.
            builder.Register(c => new SqliteLogicQueries(QueriesConnectionString))
                .As<ILogicQueries>().InstancePerLifetimeScope();

            builder.Register(c => new SqliteValidationSettingQueries(QueriesConnectionString))
                .As<IValidationSettingQueries>().InstancePerLifetimeScope();

            // CategoryComparisonFilterHandler.Write uses this to read the filter snapshot for the
            // validation draft's id and revision, then sets the flag on the matching property
            // rows.
            builder.Register(c => new SqliteSnapshotQueries(QueriesConnectionString))
                .As<ISnapshotQueries>().InstancePerLifetimeScope();

            // The repository helper gets the same connection string as the queries and is also
            // shared per scope.
            builder.Register(c => new SqliteRepositoryHelper(QueriesConnectionString))
                .As<IRepositoryHelper>().InstancePerLifetimeScope();

            // Application Service
            builder.RegisterType<ValidationSettingApplicationService>().InstancePerLifetimeScope();

            // Handlers are resolved by their concrete class; if a registration they depend on is
            // removed, resolving them fails with an Autofac resolution error before their own null
            // checks run.
            builder.RegisterType<CustomizeTableHandler>().InstancePerLifetimeScope();
            // ElementTypeHandler takes the IElementTypeRepository registered above and so shares
            // that scope's instance.
            builder.RegisterType<ElementTypeHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ElementTypeSettingHandler>().InstancePerLifetimeScope();
            builder.RegisterType<GroupingSettingHandler>().InstancePerLifetimeScope();
            builder.RegisterType<MappingSettingHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ComparingSettingHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ElementTypeExtractionSettingHandler>().InstancePerLifetimeScope();
            builder.RegisterType<PropertyExtractionSettingHandler>().InstancePerLifetimeScope();
            // LogicHandler takes ILogicRepository from above to turn a defined logic back into its
            // call text on export.
            builder.RegisterType<LogicHandler>().InstancePerLifetimeScope();
            builder.RegisterType<CustomizeUtilityHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ParameterFileHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ConfigurationFileExporter>().InstancePerLifetimeScope();
            // Needs both ICategoryComparisonFilterRepository and ISnapshotQueries from above;
            // without either registration its resolution fails.
            builder.RegisterType<CategoryComparisonFilterHandler>().InstancePerLifetimeScope();
        }
    }
}
