/*
 * Stores one validation setting of a configurator file as key, display name, value and position,
 * linked to the file by id and fixed once built.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Information.ValidationSettingAggregate;

/// <summary>
/// One validation setting a configurator file was made with; Order keeps the file's sequence.
/// </summary>
public class ValidationSetting : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public string Key { get; private set; }
    public string Name { get; private set; }
    public string Value { get; private set; }
    /// <summary>
    /// Taken as given, with no check for range or duplicates; the repository returns settings in
    /// stored order, so this value is what keeps the file's sequence.
    /// </summary>
    public int Order { get; private set; }

    protected ValidationSetting() { }
    public ValidationSetting(ConfiguratorFile configuratorFile, string key, string name, string value, int order)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        Key = key;
        Name = name;
        Value = value;
        Order = order;
    }
}
