/*
 * Records, for one configurator file, the outcome of one element pair as a list of per-property
 * results. The constructor keeps only the ids of the file and the pair, and moves the given
 * property results into a private list that callers see read-only.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Mapping.ElementPairAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.ElementResultAggregate;

/// <summary>
/// The comparison result of one element pair, property by property.
/// </summary>
public class ElementResult : Entity, IAggregateRoot
{
    private readonly List<ElementPropertyResult> _propertyResults = new List<ElementPropertyResult>();

    public Guid ConfiguratorFileId { get; private set; }
    public Guid ElementPairId { get; private set; }
    public IReadOnlyCollection<ElementPropertyResult> PropertyResults => _propertyResults;

    protected ElementResult() { }
    public ElementResult(ConfiguratorFile configuratorFile, ElementPair elementPair, IEnumerable<ElementPropertyResult> propertyResults)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        ElementPairId = elementPair.Id;
        // A null sequence throws here; an empty one gives a result with no property results.
        _propertyResults.AddRange(propertyResults);
    }
}
