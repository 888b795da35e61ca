namespace LorreVex.Share.API.Behaviors;

/// <summary>
/// Runs around a command's handler; calls next to go on to the inner behavior or the handler.
/// </summary>
public interface ICommandBehavior
{
    Task<TResult> Handle<TCommand, TResult>(TCommand command, Func<Task<TResult>> next, CancellationToken cancellationToken);
}
