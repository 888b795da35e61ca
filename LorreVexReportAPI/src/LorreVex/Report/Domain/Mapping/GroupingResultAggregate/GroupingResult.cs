using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Mapping.GroupingResultAggregate;

/// <summary>
/// The pairs of items that one property put into the same group. For the element type "Component"
/// the pairs hold component ids, otherwise element ids.
/// </summary>
public class GroupingResult : Entity, IAggregateRoot
{
    private readonly List<GroupingResultCandidatePair> _candidatePairs = new List<GroupingResultCandidatePair>();

    public Guid ConfiguratorFileId { get; private set; }
    public string ElementType { get; private set; }
    public string PropertyKey { get; private set; }
    public IReadOnlyCollection<GroupingResultCandidatePair> CandidatePairs => _candidatePairs;

    protected GroupingResult() { }
    public GroupingResult(ConfiguratorFile configuratorFile, string elementType, string propertyKey, IEnumerable<GroupingResultCandidatePair> candidatePairs)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        ElementType = elementType;
        PropertyKey = propertyKey;
        _candidatePairs.AddRange(candidatePairs);
    }
}
