namespace LorreVex.Share.API.Application.Commands;

/// <summary>
/// Handles one command type and returns its result.
/// </summary>
public interface ICommandHandler<TCommand, TResult>
{
    Task<TResult> Handle(TCommand request, CancellationToken cancellationToken);
}
