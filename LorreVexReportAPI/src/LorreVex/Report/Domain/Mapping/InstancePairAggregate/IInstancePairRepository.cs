/*
 * Bulk-inserts instance pairs and lists every instance pair of one configurator file.
 */
namespace LorreVex.Report.Domain.Mapping.InstancePairAggregate;

public interface IInstancePairRepository
{
    void BulkInsert(IEnumerable<InstancePair> instancePairs);

    IEnumerable<InstancePair> GetAllPairInConfiguratorFile(Guid configuratorFileId);
}
