/*
 * Bulk-inserts grouping results and lists all grouping results of one configurator file.
 */
namespace LorreVex.Report.Domain.Mapping.GroupingResultAggregate;

public interface IGroupingResultRepository
{
    void BulkInsert(IEnumerable<GroupingResult> groupingResults);

    IEnumerable<GroupingResult> GetAllInConfiguratorFile(Guid configuratorFileId);
}
