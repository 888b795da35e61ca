/*
 * Bulk-inserts execution properties and lists all of those belonging to one configurator file.
 */
namespace LorreVex.Report.Domain.Information.ExecutionPropertyAggregate;

public interface IExecutionPropertyRepository
{
    void BulkInsert(IEnumerable<ExecutionProperty> executionProperties);

    IEnumerable<ExecutionProperty> GetAllInConfiguratorFile(Guid configuratorFileId);
}
