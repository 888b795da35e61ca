using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LorreVex.Share.API.Behaviors;

/// <summary>
/// Runs a command inside one database transaction of the given context, committed when the handler
/// returns and rolled back when it throws. A command sent while a transaction is open joins it.
/// </summary>
public abstract class TransactionBehaviorBase<TContext> : ICommandBehavior where TContext : DbContext
{
    private readonly TContext _dbContext;
    private readonly ILogger _logger;

    protected TransactionBehaviorBase(TContext dbContext, ILogger logger)
    {
        _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<TResult> Handle<TCommand, TResult>(TCommand command, Func<Task<TResult>> next, CancellationToken cancellationToken)
    {
        if (_dbContext.Database.CurrentTransaction != null)
        {
            return await next();
        }

        await using var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken);
        _logger.LogInformation("Begin transaction {TransactionId} for {CommandName}", transaction.TransactionId, typeof(TCommand).Name);

        var response = await next();

        await transaction.CommitAsync(cancellationToken);
        _logger.LogInformation("Commit transaction {TransactionId} for {CommandName}", transaction.TransactionId, typeof(TCommand).Name);

        return response;
    }
}
