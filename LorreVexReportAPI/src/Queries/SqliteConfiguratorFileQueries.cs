/*
 * Reads comparison summaries for one configurator file from the TypeSummaries and
 * CategorySummaries tables using Dapper, and maps each row to a DTO. The constructor stores the
 * connection string and also copies it into the static DbConnectionWrapper.ConnectionString, so
 * this is state shared by every wrapper. Each query passes the caller's optional connection to a
 * new DbConnectionWrapper, runs against the connection it exposes, and disposes the wrapper when
 * the method finishes.
 */
using LorreVex.Report.API.DTO;
using LorreVex.Share.API.Queries;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace LorreVex.Report.API.Queries
{
    public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries
    {
        private readonly string _connectionString;
        public SqliteConfiguratorFileQueries(string connectionString)
        {
            // Both null and empty strings are rejected before any state changes, so the static
            // connection string is never overwritten with an empty value.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentException(nameof(connectionString));
            }

            _connectionString = connectionString;
            // This assigns a static member, so the most recently constructed instance decides the
            // string for all wrappers, including those used by earlier instances.
            DbConnectionWrapper.ConnectionString = _connectionString;
        }

        public async Task<IEnumerable<TypeSummary>> GetElementTypeSummaries(Guid configuratorFileId, DbConnection currentDbConnection = null)
        {
            using (var connectionMgr = new DbConnectionWrapper(currentDbConnection))
            {
                var conn = connectionMgr.Connection;

                // The id is matched as upper-case text, so rows must store it in that form. Rows
                // where either component id is NULL are excluded. Counts are summed per
                // ElementType, so two type-X rows with Same 3 and 4 give one entry with Same 7.
                var result = await conn.QueryAsync<dynamic>(@"
                    SELECT
                      ElementType,
                      sum(Same) AS Same,
                      sum(Diff) AS Diff,
                      sum(SourceOnly) AS SourceOnly,
                      sum(TargetOnly) AS TargetOnly
                    FROM
                      [TypeSummaries] typeSummary
                    WHERE
                      typeSummary.[ConfiguratorFileId] = @configuratorFileId
                      AND typeSummary.[FirstComponentId] IS NOT NULL
                      AND typeSummary.[SecondComponentId] IS NOT NULL
                    GROUP BY [ElementType]
                    ", new
                    {
                        configuratorFileId = configuratorFileId.ToString().ToUpper()
                    });

                var typeSummaries = new List<TypeSummary>();

                foreach (var item in result)
                {
                    // The explicit casts convert the dynamic aggregate values to int at runtime.
                    typeSummaries.Add(new TypeSummary
                    {
                        ElementType = item.ElementType,
                        Same = (int)item.Same,
                        Diff = (int)item.Diff,
                        SourceOnly = (int)item.SourceOnly,
                        TargetOnly = (int)item.TargetOnly
                    });
                }

                return typeSummaries;
            }
        }

        public async Task<IEnumerable<CategorySummary>> GetCategorySummaries(Guid configuratorFileId, DbConnection currentDbConnection = null)
        {
            using (var connectionMgr = new DbConnectionWrapper(currentDbConnection))
            {
                var conn = connectionMgr.Connection;

                // Nothing is aggregated or filtered on component ids here, so each matching row
                // yields one CategorySummary.
                var result = await conn.QueryAsync<dynamic>(@"
                    SELECT
                      ElementType,
                      Category,
                      Same,
                      Diff,
                      CantCompare
                    FROM
                      [CategorySummaries] categorySummary
                    WHERE
                      categorySummary.[ConfiguratorFileId] = @configuratorFileId
                    ", new
                {
                        configuratorFileId = configuratorFileId.ToString().ToUpper()
                    });

                var categorySummaries = new List<CategorySummary>();

                foreach (var item in result)
                {
                    categorySummaries.Add(new CategorySummary
                    {
                        ElementType = item.ElementType,
                        Category = item.Category,
                        Same = (int)item.Same,
                        Diff = (int)item.Diff,
                        CantCompare = (int)item.CantCompare
                    });
                }

                // Dapper buffers results by default, so the list is already complete when the
                // wrapper is disposed.
                return categorySummaries;
            }
        }
    }
}
