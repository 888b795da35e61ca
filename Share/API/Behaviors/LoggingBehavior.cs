using Microsoft.Extensions.Logging;

namespace LorreVex.Share.API.Behaviors;

/// <summary>
/// Logs each command before and after its handler runs.
/// </summary>
public class LoggingBehavior : ICommandBehavior
{
    private readonly ILogger<LoggingBehavior> _logger;

    public LoggingBehavior(ILogger<LoggingBehavior> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<TResult> Handle<TCommand, TResult>(TCommand command, Func<Task<TResult>> next, CancellationToken cancellationToken)
    {
        // Only the type name is logged, never the command's content.
        _logger.LogInformation("Handling command {CommandName}", typeof(TCommand).Name);
        // If the handler throws, the second message is not written and the exception passes on.
        var response = await next();
        _logger.LogInformation("Command {CommandName} handled", typeof(TCommand).Name);
        return response;
    }
}
