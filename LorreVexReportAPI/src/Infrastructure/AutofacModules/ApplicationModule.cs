/*
 * Wires the report API's storage layer into Autofac: the configurator file query class, one
 * repository per domain aggregate and the preview data handler are each mapped to their interface.
 * The connection string is passed to the module's constructor and kept in a property. Load does
 * not read it. Instead, it gives the query registration a lambda that reads the property each time
 * the query class is built. Inside one lifetime scope, every request for one of these interfaces
 * gets the same instance; the next scope gets a new one.
 */
using Autofac;
using Autofac.Core;
using LorreVex.Report.API.Application;
using LorreVex.Report.API.Queries;
using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using LorreVex.Report.Domain.ComparableModel.InstanceAggregate;
using LorreVex.Report.Domain.ComparableModel.ModelAggregate;
using LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;
using LorreVex.Report.Domain.Compare.ComponentResultAggregate;
using LorreVex.Report.Domain.Compare.ElementResultAggregate;
using LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;
using LorreVex.Report.Domain.Compare.IntegratedResultAggregate;
using LorreVex.Report.Domain.Compare.InstanceResultAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.ElementTypeSettingAggregate;
using LorreVex.Report.Domain.Information.ExecutionPropertyAggregate;
using LorreVex.Report.Domain.Information.ValidationSettingAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Report.Domain.Mapping.ElementPairAggregate;
using LorreVex.Report.Domain.Mapping.GroupingResultAggregate;
using LorreVex.Report.Domain.Mapping.InstancePairAggregate;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Report.Infrastructure.Repositories;

namespace LorreVex.Report.API.Infrastructure.AutofacModules
{
    /// <summary>
    /// Registers the query class, the repositories and the preview handler, each as one instance
    /// per lifetime scope.
    /// </summary>
    public class ApplicationModule : Module
    {
        /// <summary>
        /// Get-only, so every query instance receives the value fixed by the constructor, even
        /// though the property is read when each instance is built rather than when Load runs.
        /// </summary>
        public string QueriesConnectionString { get; }
        /// <summary>
        /// The string is only handed to the query class; repositories get their data through the
        /// DbContext registered elsewhere.
        /// </summary>
        public ApplicationModule(string queriesConnectionString)
        {
            // Stored as given, with no check; a null or empty string only shows up once the query
            // class uses it.
            QueriesConnectionString = queriesConnectionString;
        }

        /// <summary>
        /// Autofac calls this with the builder when the module is registered. If another
        /// registration for one of these interfaces is added to the same builder afterwards, it
        /// becomes the default, because the last registration wins.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Only a constructor parameter of type string named exactly "connectionString"
            // receives the value; renaming that parameter would leave it unresolved and resolution
            // would fail.
            builder.RegisterType<SqliteConfiguratorFileQueries>()
                .As<IConfiguratorFileQueries>()
                .WithParameter(new ResolvedParameter((pi, ctx) => pi.ParameterType == typeof(string) && pi.Name == "connectionString",
                (pi, ctx) => QueriesConnectionString))
                .InstancePerLifetimeScope();

            // Every repository is scoped per lifetime scope, so all repositories in one request
            // share the same scoped DbContext and their changes are saved together.
            builder.RegisterType<PreviewMasterRepository>()
                .As<IPreviewMasterRepository>()
                .InstancePerLifetimeScope();

            // As<...> exposes each type only under its interface, so asking the container for the
            // concrete repository class itself does not resolve.
            builder.RegisterType<ConfiguratorFileRepository>()
                .As<IConfiguratorFileRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ModelRepository>()
                .As<IModelRepository>()
                .InstancePerLifetimeScope();

            // Backs IInstanceRepository, which bulk-inserts instances, lists those whose original
            // component is a given one and fetches one by id.
            builder.RegisterType<InstanceRepository>()
                .As<IInstanceRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ComponentRepository>()
                .As<IComponentRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ElementRepository>()
                .As<IElementRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ComponentPairRepository>()
                .As<IComponentPairRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ElementPairRepository>()
                .As<IElementPairRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<InstancePairRepository>()
                .As<IInstancePairRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ElementResultRepository>()
                .As<IElementResultRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<InstanceResultRepository>()
                .As<IInstanceResultRepository>()
                .InstancePerLifetimeScope();

            // Both the B-rep attribute and the geometric difference repositories look up results
            // by the id of their owning component pair.
            builder.RegisterType<BrepAttrResultRepository>()
                .As<IBrepAttrResultRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<GeomDiffResultRepository>()
                .As<IGeomDiffResultRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ComponentResultRepository>()
                .As<IComponentResultRepository>()
                .InstancePerLifetimeScope();

            // Holds the links from typed results of every result table to the validator's result
            // ids.
            builder.RegisterType<IntegratedResultRepository>()
                .As<IIntegratedResultRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<GroupingResultRepository>()
                .As<IGroupingResultRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ElementTypeSettingRepository>()
                .As<IElementTypeSettingRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ExecutionPropertyRepository>()
                .As<IExecutionPropertyRepository>()
                .InstancePerLifetimeScope();

            // Its GetAllInConfiguratorFile returns settings in their stored order, which
            // ValidationSetting.Order records.
            builder.RegisterType<ValidationSettingRepository>()
                .As<IValidationSettingRepository>()
                .InstancePerLifetimeScope();

            // Scoped like the repositories it depends on; a longer lifetime would keep a
            // disposed DbContext alive past its scope.
            builder.RegisterType<PreviewDataHandler>()
                .As<IPreviewDataHandler>()
                .InstancePerLifetimeScope();
        }
    }
}
