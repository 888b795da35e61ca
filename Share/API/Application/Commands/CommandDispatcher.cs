using LorreVex.Share.API.Behaviors;
using Microsoft.Extensions.DependencyInjection;

namespace LorreVex.Share.API.Application.Commands;

/// <summary>
/// Resolves the handler of a command from the container and runs every registered behavior around
/// it, the first registered outermost.
/// </summary>
public class CommandDispatcher : ICommandDispatcher
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IEnumerable<ICommandBehavior> _behaviors;

    public CommandDispatcher(IServiceProvider serviceProvider, IEnumerable<ICommandBehavior> behaviors)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _behaviors = behaviors ?? throw new ArgumentNullException(nameof(behaviors));
    }

    public Task<TResult> Send<TCommand, TResult>(TCommand command, CancellationToken cancellationToken = default)
    {
        // Throws when no handler is registered for this command and result pair.
        var handler = _serviceProvider.GetRequiredService<ICommandHandler<TCommand, TResult>>();

        Func<Task<TResult>> next = () => handler.Handle(command, cancellationToken);
        // Wrapping from the last behavior inward makes the first registered run first: with A and
        // B, the call runs A, then B, then the handler.
        foreach (var behavior in _behaviors.Reverse())
        {
            // The local copy is needed: the lambda would otherwise capture next itself and call
            // itself without end.
            var inner = next;
            next = () => behavior.Handle(command, inner, cancellationToken);
        }

        // Nothing runs before this call; with no behaviors, the handler is called directly.
        return next();
    }
}
