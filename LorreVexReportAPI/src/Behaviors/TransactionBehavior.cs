/*
 * Binds the shared transaction behavior to ReportContext; this class adds no logic of its own.
 */
using LorreVex.Report.Infrastructure;
using LorreVex.Share.API.Behaviors;
using Microsoft.Extensions.Logging;

namespace LorreVex.Report.API.Behaviors;

public class TransactionBehavior : TransactionBehaviorBase<ReportContext>
{
    public TransactionBehavior(ReportContext dbContext, ILogger<TransactionBehavior> logger)
        : base(dbContext, logger)
    {

    }
}
