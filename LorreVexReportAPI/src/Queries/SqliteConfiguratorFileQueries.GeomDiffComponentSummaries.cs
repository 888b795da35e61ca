/*
 * Reads the geometry-difference summaries stored for one configurator file, with the name, type
 * and EnfId of both compared components, and folds the dynamic Dapper rows into one
 * GeomDiffComponentSummary per component pair. Consecutive rows for the same pair are merged, each
 * adding its diff type and value to the pair's list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using LorreVex.Report.API.DTO;
using LorreVex.Share.API.Queries;
using Dapper;

namespace LorreVex.Report.API.Queries
{
    public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries
    {
        public async Task<IEnumerable<GeomDiffComponentSummary>> GetGeomDiffComponentSummaries(Guid configuratorFileId, DbConnection currentDbConnection = null)
        {
            // The connection comes from a DbConnectionWrapper built around the optional caller
            // connection, and the using declaration disposes the wrapper when the method ends.
            using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
            var connection = connectionMgr.Connection;

            var query =
                @"
                    SELECT
                      geomDiffTypeSummary.[ConfiguratorFileId] AS ConfiguratorFileId,
                      geomDiffTypeSummary.[FirstComponentId] AS FirstComponentId,
                      geomDiffTypeSummary.[SecondComponentId] AS SecondComponentId,
                      first.[Name] AS FirstComponentName,
                      second.[Name] AS SecondComponentName,
                      first.[Type] AS FirstComponentType,
                      second.[Type] AS SecondComponentType,
                      first.[EnfId] AS FirstComponentEnfId,
                      second.[EnfId] AS SecondComponentEnfId,
                      geomDiffTypeSummary.[GeomDiffType] AS GeomDiffType,
                      geomDiffTypeSummary.[Diff] AS GeomDiff
                    FROM
                      [GeomDiffTypeSummaries] geomDiffTypeSummary
                      JOIN [Components] first ON geomDiffTypeSummary.[FirstComponentId] = first.[Id]
                      JOIN [Components] second ON geomDiffTypeSummary.[SecondComponentId] = second.[Id]
                    WHERE
                      geomDiffTypeSummary.[ConfiguratorFileId] = @configuratorFileId";

            // Guid.ToString() yields lowercase hex digits, so ToUpper sends the id as uppercase
            // 8-4-4-4-12 text, the form the ConfiguratorFileId column is compared against.
            var res = await connection.QueryAsync(query, new
            {
                configuratorFileId = configuratorFileId.ToString().ToUpper()
            });

            var list = new List<GeomDiffComponentSummary>();
            foreach (var item in res)
            {
                // A row whose GeomDiffType is null still yields a component pair, just one with no
                // diff entry; otherwise Diff is cast to int.
                var newGeomDiffTypeSummary = item.GeomDiffType == null ? null : new GeomDiffTypeSummary
                {
                    GeomDiffType = item.GeomDiffType,
                    Diff = (int)item.GeomDiff
                };
                var lastComponent = list.LastOrDefault();
                // A new pair starts only when the list is empty or either id differs from the
                // previous entry. Example: rows (A,B,X), (A,B,Y), (A,C,X) give A-B with X and Y,
                // then A-C with X; a later (A,B) row would open a second A-B entry.
                if (lastComponent == null || item.FirstComponentId != lastComponent.FirstComponentId ||
                    item.SecondComponentId != lastComponent.SecondComponentId)
                {
                    list.Add(new GeomDiffComponentSummary
                    {
                        ConfiguratorFileId = item.ConfiguratorFileId,
                        FirstComponentId = item.FirstComponentId,
                        SecondComponentId = item.SecondComponentId,
                        FirstComponentName = item.FirstComponentName,
                        SecondComponentName = item.SecondComponentName,
                        FirstComponentType = GetComponentType(item.FirstComponentType),
                        SecondComponentType = GetComponentType(item.SecondComponentType),
                        FirstComponentEnfId = item.FirstComponentEnfId,
                        SecondComponentEnfId = item.SecondComponentEnfId,
                        GeomDiffTypeSummaries = new List<GeomDiffTypeSummary>()
                    });
                    // list.Last() is the pair just added; lastComponent still points at the
                    // previous one.
                    if (newGeomDiffTypeSummary != null) list.Last().GeomDiffTypeSummaries.Add(newGeomDiffTypeSummary);
                    continue;
                }

                // Same pair as the previous row, so only the diff entry is appended.
                if (newGeomDiffTypeSummary != null) lastComponent.GeomDiffTypeSummaries.Add(newGeomDiffTypeSummary);
            }

            // Holds no entries when the file has no summary rows.
            return list;
        }
    }
}
