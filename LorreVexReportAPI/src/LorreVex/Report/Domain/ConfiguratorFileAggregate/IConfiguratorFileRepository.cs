/*
 * Adds a configurator file, returning it, and finds one by id.
 */
namespace LorreVex.Report.Domain.ConfiguratorFileAggregate;

public interface IConfiguratorFileRepository
{
    ConfiguratorFile Add(ConfiguratorFile configuratorFile);

    ValueTask<ConfiguratorFile?> GetAsync(Guid id);
}
