/*
 * Loads every integrated-result row for one configurator file and maps each row to a DTO. Rows
 * come back from Dapper as dynamic objects, so their fields are read by column name.
 */
using LorreVex.Share.API.Queries;
using Dapper;
using System.Data.Common;

namespace LorreVex.Report.API.Queries
{
    public partial class SqliteConfiguratorFileQueries
        : IConfiguratorFileQueries
    {
        public async Task<IEnumerable<DTO.IntegratedResult>> GetIntegratedResults(
            Guid configuratorFileId,
            DbConnection? currentDbConnection = null)
        {
            // The wrapper is disposed when the method returns, after the query has run.
            using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
            var connection = connectionMgr.Connection!;

            var allIntegratedEntities = await connection.QueryAsync(
                sql: @"
                    SELECT
                      *
                    FROM
                      [IntegratedResults] integratedResult
                    WHERE
                      integratedResult.[ConfiguratorFileId] = @configuratorFileId
                    ",
                param: new { configuratorFileId = configuratorFileId.ToString().ToUpper() });

            // Select is deferred: the mapping runs only when the caller enumerates the result.
            return allIntegratedEntities.Select(x => new DTO.IntegratedResult
            {
                Id = x.ResultId,
                ResultType = GetResultType(x.ResultType),
                ResultId = x.TypedResultId
            });
        }
    }
}
