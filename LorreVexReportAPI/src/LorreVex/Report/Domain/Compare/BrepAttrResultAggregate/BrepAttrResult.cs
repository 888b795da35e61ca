/*
 * Records the result of comparing one B-rep attribute across a component pair, as an aggregate
 * root that points at its configurator file and owning pair by id only. The constructor takes the
 * full entities, copies their ids and assigns a fresh Guid. Every setter is private, so the values
 * stay as built.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;

/// <summary>
/// The comparison of one B-rep attribute of the two components of a pair.
/// </summary>
public class BrepAttrResult : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public Guid OwnerComponentPairId { get; private set; }
    public string BrepAttrType { get; private set; }
    public string? PropertyKey { get; private set; }
    public string ValueType { get; private set; }
    public Result Result { get; private set; }
    public BrepAttrResultProperty? FirstProperty { get; private set; }
    public BrepAttrResultProperty? SecondProperty { get; private set; }

    protected BrepAttrResult() { }
    /// <summary>
    /// Reads .Id from both entities, so a null configurator file or pair throws; the property key
    /// and either side's property may be null.
    /// </summary>
    public BrepAttrResult(ConfiguratorFile configuratorFile, ComponentPair ownerComponentPair, string brepAttrType, string? propertyKey,
        string valueType, Result result, BrepAttrResultProperty? firstProperty, BrepAttrResultProperty? secondProperty)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        OwnerComponentPairId = ownerComponentPair.Id;
        BrepAttrType = brepAttrType;
        PropertyKey = propertyKey;
        ValueType = valueType;
        Result = result;
        FirstProperty = firstProperty;
        SecondProperty = secondProperty;
    }
}
