/*
 * Registers what the command pipeline resolves: the dispatcher, each closed ICommandHandler<,>
 * type found in the assembly holding ImportSettingCommand, and the behaviours, all per lifetime
 * scope so a scope shares one instance of each.
 */
using Autofac;

using System.Reflection;
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.API.Behaviors;
using LorreVex.Setting.API.Application.Commands;
using LorreVex.Setting.API.Behaviors;

namespace LorreVex.Setting.API.Infrastructure.AutofacModules
{
    /// <summary>
    /// Registers the command dispatcher, every command handler and the command behaviours.
    /// </summary>
    public class CommandModule : Autofac.Module
    {
        private readonly bool _isStandalone;

        public CommandModule(bool isStandalone)
        {
            this._isStandalone = isStandalone;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Dispacher
            builder.RegisterType<CommandDispatcher>().As<ICommandDispatcher>().InstancePerLifetimeScope();

            // Handlers
            builder.RegisterAssemblyTypes(typeof(ImportSettingCommand).GetTypeInfo().Assembly)
                .AsClosedTypesOf(typeof(ICommandHandler<,>))
                .InstancePerLifetimeScope();

            // Behaviors
            builder.RegisterType<LoggingBehavior>().As<ICommandBehavior>().InstancePerLifetimeScope();
            // StandaloneAppBehavior is added only when the service runs on its own; without it,
            // results carrying new drafts are not saved by that behaviour.
            if (_isStandalone)
            {
                builder.RegisterType<StandaloneAppBehavior>().As<ICommandBehavior>().InstancePerLifetimeScope();
            }
            // Resolved as a collection, ICommandBehavior registrations come back in this order:
            // logging, the standalone behaviour if present, then the transaction.
            builder.RegisterType<TransactionBehavior>().As<ICommandBehavior>().InstancePerLifetimeScope();
        }
    }
}
