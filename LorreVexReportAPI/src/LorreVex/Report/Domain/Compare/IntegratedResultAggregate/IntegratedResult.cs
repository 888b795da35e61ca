using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.IntegratedResultAggregate;

/// <summary>
/// Ties a result of any type (TypedResultId, in the table ResultType names) to the result id the
/// validator gave it, so the id survives an import and export. ResultId is null when the file gave
/// none.
/// </summary>
public class IntegratedResult : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public ResultType ResultType { get; private set; }
    public Guid TypedResultId { get; private set; }
    public Guid? ResultId { get; private set; }

    protected IntegratedResult() { }
    public IntegratedResult(ConfiguratorFile configuratorFile, ResultType resultType, Guid typedResultId, Guid? resultId)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        ResultType = resultType;
        TypedResultId = typedResultId;
        ResultId = resultId;
    }
}
