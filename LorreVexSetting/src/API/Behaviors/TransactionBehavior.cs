using LorreVex.Setting.Infrastructure;
using LorreVex.Share.API.Behaviors;
using Microsoft.Extensions.Logging;

namespace LorreVex.Setting.API.Behaviors;

/// <summary>
/// Binds the shared transaction behavior to SettingContext, so each command runs in one
/// transaction of the setting database.
/// </summary>
public class TransactionBehavior : TransactionBehaviorBase<SettingContext>
{
    public TransactionBehavior(SettingContext dbContext, ILogger<TransactionBehavior> logger)
        : base(dbContext, logger)
    {
    }
}
