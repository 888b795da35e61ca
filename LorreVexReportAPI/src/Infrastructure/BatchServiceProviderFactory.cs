/*
 * Builds the dependency-injection container. It adds the database context with the chosen
 * connection string to the service collection, copies those services into an Autofac builder, and
 * then adds the command and application modules. CreateServiceProvider turns the finished builder
 * into the service provider.
 */
using Autofac.Extensions.DependencyInjection;
using Autofac;
using LorreVex.Report.API.Infrastructure.AutofacModules;
using Microsoft.Extensions.DependencyInjection;

namespace LorreVex.Report.API.Infrastructure
{
    internal class BatchServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
    {
        private readonly string _connectionString = "Data Source=:memory:";

        public BatchServiceProviderFactory(string connectionString)
        {
            // A null, empty or whitespace argument keeps the in-code default connection string.
            if (!String.IsNullOrWhiteSpace(connectionString))
                _connectionString = connectionString;
        }

        public ContainerBuilder CreateBuilder(IServiceCollection services)
        {
            services.AddCustomDbContext(_connectionString);

            // Autofac Service Provider
            var containerBuilder = new ContainerBuilder();
            containerBuilder.Populate(services);
            // Modules are registered after Populate, so where one registers the same service as
            // the collection, Autofac's last-registration-wins rule makes the module's
            // registration the default.
            containerBuilder.RegisterModule(new CommandModule());
            containerBuilder.RegisterModule(new ApplicationModule(_connectionString));
            return containerBuilder;
        }

        public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder)
        {
            return new AutofacServiceProvider(containerBuilder.Build());
        }
    }
}
