namespace LorreVex.Report.Domain.Mapping.GroupingResultAggregate;

/// <summary>
/// An item of the first model and one of the second in the same group.
/// </summary>
public class GroupingResultCandidatePair
{
    public Guid Id { get; private set; }
    public Guid FirstId { get; private set; }
    public Guid SecondId { get; private set; }

    protected GroupingResultCandidatePair() { }
    public GroupingResultCandidatePair(Guid firstId, Guid secondId)
    {
        Id = Guid.NewGuid();
        FirstId = firstId;
        SecondId = secondId;
    }
}
