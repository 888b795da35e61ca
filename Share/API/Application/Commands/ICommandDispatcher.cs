namespace LorreVex.Share.API.Application.Commands;

/// <summary>
/// Sends a command to its handler through the registered behaviors.
/// </summary>
public interface ICommandDispatcher
{
    Task<TResult> Send<TCommand, TResult>(TCommand command, CancellationToken cancellationToken = default);
}
