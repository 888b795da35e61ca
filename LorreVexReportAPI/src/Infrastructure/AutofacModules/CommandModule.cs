/*
 * Registers the command pipeline with Autofac: a dispatcher, every closed ICommandHandler<,> in
 * the assembly holding ImportConfiguratorFileCommand, and two command behaviors. All of these are
 * shared within one lifetime scope.
 */
using System.Reflection;
using Autofac;
using LorreVex.Report.API.Application.Commands;
using LorreVex.Report.API.Behaviors;
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.API.Behaviors;

namespace LorreVex.Report.API.Infrastructure.AutofacModules
{
    public class CommandModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CommandDispatcher>()
                .As<ICommandDispatcher>()
                .InstancePerLifetimeScope();

            builder.RegisterAssemblyTypes(typeof(ImportConfiguratorFileCommand).GetTypeInfo().Assembly)
                .AsClosedTypesOf(typeof(ICommandHandler<,>)).InstancePerLifetimeScope();

            // When ICommandBehavior is resolved as a collection, Autofac returns these in
            // registration order, logging and then transaction, so swapping the two registrations
            // swaps that order.
            builder.RegisterType<LoggingBehavior>()
                .As<ICommandBehavior>()
                .InstancePerLifetimeScope();

            builder.RegisterType<TransactionBehavior>()
                .As<ICommandBehavior>()
                .InstancePerLifetimeScope();
        }
    }
}
