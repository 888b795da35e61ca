/*
 * Builds the Autofac container for a batch host. CreateBuilder calls AddCustomDbContext with the
 * connection string and copies the resulting service registrations into a new ContainerBuilder. It
 * then adds the command module in standalone mode and the application module.
 * CreateServiceProvider builds that builder and wraps it as an IServiceProvider, so CreateBuilder
 * has to run first.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using LorreVex.Setting.API.Infrastructure.AutofacModules;

namespace LorreVex.Setting.API.Infrastructure
{
    class BatchServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
    {
        /// <summary>
        /// The constructor keeps this value when it receives null, an empty string or whitespace
        /// only.
        /// </summary>
        private readonly string _connectionString = "Data Source=:memory:";

        public BatchServiceProviderFactory(string connectionString)
        {
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                this._connectionString = connectionString;
            }
        }

        public ContainerBuilder CreateBuilder(IServiceCollection services)
        {
            // This must run before Populate, because Populate copies only the registrations that
            // already exist in services.
            services.AddCustomDbContext(this._connectionString);
            var container = new ContainerBuilder();
            container.Populate(services);

            // Command
            container.RegisterModule(new CommandModule(isStandalone: true));

            // Application
            container.RegisterModule(new ApplicationModule(this._connectionString));

            return container;
        }

        public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder)
        {
            return new AutofacServiceProvider(containerBuilder.Build());
        }
    }
}
