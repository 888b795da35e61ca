/*
 * Stores one key and value describing the validator run behind a configurator file, linked to it
 * by id; the constructor gives it a new Guid, and the values cannot change afterwards.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Information.ExecutionPropertyAggregate;

/// <summary>
/// One fact about the validator run that made a configurator file.
/// </summary>
public class ExecutionProperty : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public string Key { get; private set; }
    public string Value { get; private set; }

    protected ExecutionProperty() { }
    /// <summary>
    /// Nothing here rejects a repeated key for the same file.
    /// </summary>
    public ExecutionProperty(ConfiguratorFile configuratorFile, string key, string value)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        Key = key;
        Value = value;
    }
}
