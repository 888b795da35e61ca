using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ElementTypeSettingAggregate;

/// <summary>
/// Whether the elements of a type were compared in a configurator file.
/// </summary>
public class ElementTypeSetting : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public string TypeKey { get; private set; }
    public bool IsEnabled { get; private set; }

    protected ElementTypeSetting() { }
    public ElementTypeSetting(ConfiguratorFile configuratorFile, string typeKey, bool isEnabled)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        TypeKey = typeKey;
        IsEnabled = isEnabled;
    }
}
