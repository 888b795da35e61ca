using LorreVex.Report.Domain.ComparableModel.ModelAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ConfiguratorFileAggregate;

/// <summary>
/// One imported validator result: the two models it compares. Pairs, results and settings of the
/// file refer to it by id.
/// </summary>
public class ConfiguratorFile : Entity, IAggregateRoot
{
    public Guid FirstModelId { get; private set; }
    public Guid SecondModelId { get; private set; }

    protected ConfiguratorFile() { }
    public ConfiguratorFile(Model firstModel, Model secondModel)
    {
        Id = Guid.NewGuid();
        FirstModelId = firstModel.Id;
        SecondModelId = secondModel.Id;
    }
}
