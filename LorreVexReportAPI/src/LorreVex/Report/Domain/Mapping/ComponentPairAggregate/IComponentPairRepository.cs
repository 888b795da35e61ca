/*
 * Bulk-inserts component pairs and lists every pair of one configurator file.
 */
namespace LorreVex.Report.Domain.Mapping.ComponentPairAggregate;

public interface IComponentPairRepository
{
    void BulkInsert(IEnumerable<ComponentPair> componentPairs);

    IEnumerable<ComponentPair> GetAllPairInConfiguratorFile(Guid configuratorFileId);
}
