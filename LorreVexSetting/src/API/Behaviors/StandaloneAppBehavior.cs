using LorreVex.Setting.API.Application.Commands;
using LorreVex.Setting.Infrastructure;
using LorreVex.Share.API.Behaviors;
using Microsoft.Extensions.Logging;

namespace LorreVex.Setting.API.Behaviors;

/// <summary>
/// Registered when the service runs on its own: the service itself then keeps the drafts a
/// command creates. When the command's result carries new drafts (INewDrafts), the unit of work
/// is saved, with the changes that created them; a result without new drafts saves nothing.
/// </summary>
public class StandaloneAppBehavior : ICommandBehavior
{
    private readonly SettingContext _context;
    private readonly ILogger<StandaloneAppBehavior> _logger;

    public StandaloneAppBehavior(SettingContext context, ILogger<StandaloneAppBehavior> logger)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<TResult> Handle<TCommand, TResult>(TCommand command, Func<Task<TResult>> next, CancellationToken cancellationToken)
    {
        var result = await next();

        if (result is INewDrafts newDrafts && newDrafts.Drafts.Count > 0)
        {
            await _context.SaveEntitiesAsync(cancellationToken);
            foreach (var (id, draft) in newDrafts.Drafts)
            {
                _logger.LogInformation("New draft {DraftId} of {MasterId} saved", draft.Id, id);
            }
        }

        return result;
    }
}
