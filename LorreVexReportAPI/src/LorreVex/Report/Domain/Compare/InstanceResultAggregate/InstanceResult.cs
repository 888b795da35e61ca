/*
 * Records, for one configurator file, how one instance pair compared, property by property. Only
 * the ids of the file and the pair are kept, and the given property results go into a private list
 * exposed as a read-only collection.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Mapping.InstancePairAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.InstanceResultAggregate;

/// <summary>
/// The comparison result of one instance pair, property by property.
/// </summary>
public class InstanceResult : Entity, IAggregateRoot
{
    /// <summary>
    /// Filled once in the constructor; no shown member adds or removes later.
    /// </summary>
    private readonly List<InstancePropertyResult> _propertyResults = new List<InstancePropertyResult>();

    public Guid ConfiguratorFileId { get; private set; }
    public Guid InstancePairId { get; private set; }
    public IReadOnlyCollection<InstancePropertyResult> PropertyResults => _propertyResults;

    protected InstanceResult() { }
    public InstanceResult(ConfiguratorFile configuratorFile, InstancePair instancePair, IEnumerable<InstancePropertyResult> propertyResults)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        InstancePairId = instancePair.Id;
        // A null sequence throws; an empty one leaves no property results.
        _propertyResults.AddRange(propertyResults);
    }
}
