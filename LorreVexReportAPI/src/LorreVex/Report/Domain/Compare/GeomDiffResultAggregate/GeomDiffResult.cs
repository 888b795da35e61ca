/*
 * Records one geometric difference between the two components of a pair, referring to its
 * configurator file and owning pair by id. It keeps the validator's own GeomDiffId beside a fresh
 * Guid Id. Either side and the shared polygon outline may be absent, and private setters keep all
 * values as the constructor set them.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;

/// <summary>
/// One geometric difference the validator found between the two components of a pair, with what
/// it found on each side and what the sides share.
/// </summary>
public class GeomDiffResult : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public Guid OwnerComponentPairId { get; private set; }
    public string GeomDiffType { get; private set; }
    public long GeomDiffId { get; private set; }
    public GeomDiffResultProperty? FirstProperty { get; private set; }
    public GeomDiffResultProperty? SecondProperty { get; private set; }
    public GeomDiffResultCommonProperty? CommonProperty { get; private set; }

    protected GeomDiffResult() { }
    /// <summary>
    /// Both entity arguments are dereferenced for their ids, so neither may be null; the three
    /// property arguments may be.
    /// </summary>
    public GeomDiffResult(ConfiguratorFile configuratorFile, ComponentPair ownerComponentPair, string geomDiffType, long geomDiffId,
        GeomDiffResultProperty? firstProperty, GeomDiffResultProperty? secondProperty, GeomDiffResultCommonProperty? commonProperty)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        OwnerComponentPairId = ownerComponentPair.Id;
        GeomDiffType = geomDiffType;
        GeomDiffId = geomDiffId;
        FirstProperty = firstProperty;
        SecondProperty = secondProperty;
        CommonProperty = commonProperty;
    }
}
