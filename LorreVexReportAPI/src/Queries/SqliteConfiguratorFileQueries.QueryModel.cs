/*
 * Rebuilds the summary tables for one configurator file from its comparison result tables, using
 * SQL run through Dapper on a SQLite connection. CreateQueryModel first deletes the file's rows
 * from each summary and property-key table, then inserts fresh rows in a fixed order, because
 * later summaries read earlier ones. Element summaries feed type summaries; type, B-rep attribute
 * and geometry-difference summaries feed component summaries; component summaries feed instance
 * summaries. CreateQueryModelInTransaction runs the same rebuild on its own connection inside one
 * transaction, so the deletes and inserts are committed together.
 */
using LorreVex.Report.Domain.Type;
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace LorreVex.Report.API.Queries
{
    public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries
    {
        /// <summary>
        /// Each INSERT below has no column list, so SQLite fills the target columns by position and
        /// each SELECT's column order must match its table's column order. The repeated Count(x = y
        /// OR NULL) pattern counts matching rows. A true comparison gives 1, and 1 OR NULL is 1. A
        /// false one gives 0, and 0 OR NULL is NULL, which COUNT skips. Rows with results Same,
        /// Diff, Same give Same = 2 and Diff = 1.
        /// </summary>
        public async Task CreateQueryModel(Guid configuratorFileId, DbConnection? currentDbConnection = null)
        {
            // The caller may pass an open connection, for example one that already has a
            // transaction, or leave it null; either way the statements run on the wrapper's
            // Connection.
            using (var connectionMgr = new Share.API.Queries.DbConnectionWrapper(currentDbConnection))
            {
                // Guid.ToString gives lower-case hex in the hyphenated form, and ToUpper turns it
                // to upper case. Every statement compares [ConfiguratorFileId] with this exact
                // text, and SQLite's default binary collation compares case-sensitively.
                var fileId = configuratorFileId.ToString().ToUpper();
                var connection = connectionMgr.Connection;

                // All the file's old rows are removed before any insert, so running the rebuild
                // again replaces the summaries instead of adding duplicates. ElementSummaries gets
                // one row per element result of an enabled element type. The stored pair result
                // wins if present. Otherwise a missing first element gives TargetOnly, a missing
                // second gives SourceOnly, and no property result of Diff, SourceOnly or
                // TargetOnly gives Same; anything else gives Diff.
                await connection.QueryAsync(@"DELETE FROM [ElementSummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // TypeSummaries is filled only after ElementSummaries, because it counts Same,
                // Diff, SourceOnly and TargetOnly element summaries per first component, second
                // component and element type. For example, three elements of one type in a
                // component pair, two Same and one SourceOnly, give Same = 2, Diff = 0, SourceOnly
                // = 1, TargetOnly = 0.
                await connection.QueryAsync(@"DELETE FROM [TypeSummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // ComponentSummaries is filled after the type, geometry-difference and B-rep
                // attribute summaries, which it joins by component pair. A stored pair result
                // wins, then missing sides give TargetOnly or SourceOnly. Next, the type summaries
                // are checked, then the B-rep attribute summaries, then the geometry-difference
                // summaries. A NULL Diff there can only come from a LEFT JOIN with no matching
                // summary row, since COUNT never returns NULL; it leads to Same. Any joined row
                // with a nonzero Diff, SourceOnly or TargetOnly leads to Diff.
                await connection.QueryAsync(@"DELETE FROM [ComponentSummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // InstanceSummaries is filled last among the summaries, because it reads
                // ComponentSummaries. The instance pair's stored result wins, then missing sides
                // give TargetOnly or SourceOnly. After that, the summary of the component pair
                // built from both instances' OriginalComponentId passes on NotCompare or Diff. IS
                // is used so that a missing component summary (NULL) simply fails the test.
                // Otherwise any instance property result of Diff, SourceOnly or TargetOnly gives
                // Diff, and none gives Same.
                await connection.QueryAsync(@"DELETE FROM [InstanceSummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // CategorySummaries reads only base result tables, so its place in the order is
                // free. It looks only at the properties of each pair's first element whose
                // Category is not NULL. It counts the property results as Same, Diff or
                // CantCompare per element type and category, matching each property result to its
                // property by key.
                await connection.QueryAsync(@"DELETE FROM [CategorySummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // GeomDiffTypeSummaries counts every geometry-difference result row as a Diff, per
                // owning component pair and difference type. Five results of one type in one pair
                // give Diff = 5.
                await connection.QueryAsync(@"DELETE FROM [GeomDiffTypeSummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // BrepAttrTypeSummaries counts B-rep attribute results as Same, Diff, SourceOnly
                // or TargetOnly per owning component pair and attribute type, in the same way as
                // the type summaries.
                await connection.QueryAsync(@"DELETE FROM [BrepAttrTypeSummaries] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // ElementPropertyKeys gets each distinct property key found on either element of a
                // pair. A pair with only a first element lists only that element's keys, and a key
                // present on both elements appears once because of DISTINCT.
                await connection.QueryAsync(@"DELETE FROM [ElementPropertyKeys] WHERE [ConfiguratorFileId] = @fileId", new { fileId });
                // InstancePropertyKeys is built like ElementPropertyKeys, from the properties of
                // either instance in each instance pair of the file.
                await connection.QueryAsync(@"DELETE FROM [InstancePropertyKeys] WHERE [ConfiguratorFileId] = @fileId", new { fileId });

                //CategorySummaries
                await connection.QueryAsync($@"
                    INSERT INTO [CategorySummaries]
                    SELECT
                        elementResult.[ConfiguratorFileId],
                        element.[Type] AS ElementType,
                        elementProperty.[Category] AS Category,
                        Count(elementPropertyResult.[Result] = {Result.Same.Id} OR NULL) AS Same,
                        Count(elementPropertyResult.[Result] = {Result.Diff.Id} OR NULL) AS Diff,
                        Count(elementPropertyResult.[Result] = {Result.CantCompare.Id} OR NULL) AS CantCompare
                    FROM
                        [ElementResults] elementResult
                        JOIN [ElementPropertyResults] elementPropertyResult ON elementPropertyResult.[ElementResultId] = elementResult.[Id]
                        JOIN [ElementPairs] elementPair ON elementPair.[Id] = elementResult.[elementPairId]
                        JOIN [Elements] element ON elementPair.[FirstElementId] = element.[Id]
                        JOIN [ElementProperties] elementProperty ON elementProperty.[ElementId] = element.[Id] AND elementPropertyResult.[Key] = elementProperty.[Key]
                    WHERE
                        elementResult.[ConfiguratorFileId] = @fileId AND elementProperty.[Category] IS NOT NULL
                    GROUP BY element.[Type], elementProperty.[Category]
                    ", new { fileId });

                //ElementSummaries
                await connection.QueryAsync($@"
                    INSERT INTO [ElementSummaries]
                    SELECT
                        elementResult.[ConfiguratorFileId],
                        elementResult.[Id] AS ElementResultId,
                        ownerComponentPair.[Id] AS ComponentPairId,
                        ownerComponentPair.[FirstComponentId],
                        ownerComponentPair.[SecondComponentId],
                        firstElement.[Id],
                        secondElement.[Id],
                        elementTypeSetting.[TypeKey],
                        CASE
                            WHEN elementPair.[Result] IS NOT NULL THEN elementPair.[Result]
                            WHEN elementPair.[FirstElementId] IS NULL THEN {Result.TargetOnly.Id}
                            WHEN elementPair.[SecondElementId] IS NULL THEN {Result.SourceOnly.Id}
                            WHEN propertyResult.[ElementResultId] IS NULL THEN {Result.Same.Id}
                            ELSE {Result.Diff.Id}
                        END AS Result
                    FROM
                        [ElementResults] elementResult
                        JOIN [ElementPairs] elementPair ON elementPair.[Id] = elementResult.[elementPairId]
                        JOIN [ComponentPairs] ownerComponentPair ON ownerComponentPair.[Id] = elementPair.[OwnerComponentPairId]
                        LEFT JOIN [Elements] firstElement ON elementPair.[FirstElementId] = firstElement.[Id]
                        LEFT JOIN [Elements] secondElement ON elementPair.[SecondElementId] = secondElement.[Id]
                        JOIN [ElementTypeSettings] elementTypeSetting ON elementTypeSetting.[TypeKey] = firstElement.[Type] OR elementTypeSetting.[TypeKey] = secondElement.[Type]
                        LEFT JOIN (
                            SELECT DISTINCT [ElementResultId]
                            FROM [ElementPropertyResults]
                            WHERE [Result] IN ({Result.Diff.Id}, {Result.SourceOnly.Id}, {Result.TargetOnly.Id})
                        ) AS propertyResult ON elementResult.[Id] = propertyResult.[ElementResultId]
                    WHERE
                        elementResult.[ConfiguratorFileId] = @fileId
                        AND elementTypeSetting.[ConfiguratorFileId] = @fileId
                        AND elementTypeSetting.[IsEnabled] = 1", new { fileId });

                //TypeSummaries
                await connection.QueryAsync($@"
                    INSERT INTO [TypeSummaries]
                    SELECT
                        elementSummary.[ConfiguratorFileId],
                        elementSummary.[ComponentPairId],
                        elementSummary.[FirstComponentId],
                        elementSummary.[SecondComponentId],
                        elementSummary.[ElementType],
                        Count(elementSummary.[Result] = {Result.Same.Id} OR NULL) AS Same,
                        Count(elementSummary.[Result] = {Result.Diff.Id} OR NULL) AS Diff,
                        Count(elementSummary.[Result] = {Result.SourceOnly.Id} OR NULL) As SourceOnly,
                        Count(elementSummary.[Result] = {Result.TargetOnly.Id} OR NULL) As TargetOnly
                    FROM
                        [ElementSummaries] elementSummary
                    WHERE
                        elementSummary.[ConfiguratorFileId] = @fileId
                    GROUP BY elementSummary.[FirstComponentId], elementSummary.[SecondComponentId], elementSummary.[ElementType]", new { fileId });

                //GeomDiffSummaries
                await connection.QueryAsync(@"
                    INSERT INTO [GeomDiffTypeSummaries]
                    SELECT
                        geomDiffResult.[ConfiguratorFileId],
                        componentPair.[Id] AS ComponentPairId,
                        componentPair.[FirstComponentId],
                        componentPair.[SecondComponentId],
                        geomDiffResult.[GeomDiffType],
                        Count(1) AS Diff
                    FROM
                        [GeomDiffResults] geomDiffResult
                        JOIN [ComponentPairs] componentPair ON geomDiffResult.[OwnerComponentPairId] = componentPair.[Id]
                    WHERE
                        geomDiffResult.[ConfiguratorFileId] = @fileId
                    GROUP BY geomDiffResult.[OwnerComponentPairId], geomDiffResult.[GeomDiffType]", new { fileId });

                //BrepAttrTypeSummaries
                await connection.QueryAsync($@"
                    INSERT INTO [BrepAttrTypeSummaries]
                    SELECT
                        brepAttrResult.[ConfiguratorFileId],
                        componentPair.[Id] AS ComponentPairId,
                        componentPair.[FirstComponentId],
                        componentPair.[SecondComponentId],
                        brepAttrResult.[BrepAttrType],
                        Count(brepAttrResult.[Result] = {Result.Same.Id} OR NULL) AS Same,
                        Count(brepAttrResult.[Result] = {Result.Diff.Id} OR NULL) AS Diff,
                        Count(brepAttrResult.[Result] = {Result.SourceOnly.Id} OR NULL) As SourceOnly,
                        Count(brepAttrResult.[Result] = {Result.TargetOnly.Id} OR NULL) As TargetOnly
                    FROM
                        [BrepAttrResults] brepAttrResult
                        JOIN [ComponentPairs] componentPair ON brepAttrResult.[OwnerComponentPairId] = componentPair.[Id]
                    WHERE
                        brepAttrResult.[ConfiguratorFileId] = @fileId
                    GROUP BY brepAttrResult.[OwnerComponentPairId], brepAttrResult.[BrepAttrType]", new { fileId });

                //ComponentSummaries
                await connection.QueryAsync($@"
                    INSERT INTO [ComponentSummaries]
                    SELECT
                        componentResult.[ConfiguratorFileId],
                        componentResult.[Id],
                        componentPair.[FirstComponentId],
                        componentPair.[SecondComponentId],
                        CASE
                            WHEN componentPair.[Result] IS NOT NULL THEN componentPair.[Result]
                            WHEN componentPair.[FirstComponentId] IS NULL THEN {Result.TargetOnly.Id}
                            WHEN componentPair.[SecondComponentId] IS NULL THEN {Result.SourceOnly.Id}
                            WHEN typeSummary.[Diff] IS NULL AND brepAttrTypeSummary.[Diff] IS NULL AND geomDiffTypeSummary.[Diff] IS NULL THEN {Result.Same.Id}
                            WHEN Count(typeSummary.Diff > 0 OR typeSummary.SourceOnly > 0 OR typeSummary.TargetOnly > 0 OR NULL) > 0 THEN {Result.Diff.Id}
                            WHEN brepAttrTypeSummary.[Diff] IS NULL AND geomDiffTypeSummary.[Diff] IS NULL THEN {Result.Same.Id}
                            WHEN Count(brepAttrTypeSummary.Diff > 0 OR brepAttrTypeSummary.SourceOnly > 0 OR brepAttrTypeSummary.TargetOnly > 0 OR NULL) > 0 THEN {Result.Diff.Id}
                            WHEN geomDiffTypeSummary.[Diff] IS NULL THEN {Result.Same.Id}
                            WHEN Count(geomDiffTypeSummary.Diff > 0 OR NULL) > 0 THEN {Result.Diff.Id}
                            ELSE {Result.Same.Id}
                        END AS Result
                    FROM
                        [ComponentResults] componentResult
                        JOIN [ComponentPairs] componentPair ON componentResult.[ComponentPairId] = componentPair.[Id]
                        LEFT JOIN [TypeSummaries] typeSummary ON typeSummary.[ComponentPairId] = componentPair.[Id]
                        LEFT JOIN [BrepAttrTypeSummaries] brepAttrTypeSummary ON brepAttrTypeSummary.[ComponentPairId] = componentPair.[Id]
                        LEFT JOIN [GeomDiffTypeSummaries] geomDiffTypeSummary ON geomDiffTypeSummary.[ComponentPairId] = componentPair.[Id]
                    WHERE
                        componentResult.[ConfiguratorFileId] = @fileId
                    GROUP BY componentPair.[FirstComponentId], componentPair.[SecondComponentId];", new { fileId });

                //InstanceSummaries
                await connection.QueryAsync($@"
                    INSERT INTO [InstanceSummaries]
                    SELECT
                        instanceResult.[ConfiguratorFileId],
                        instanceResult.[Id],
                        firstInstance.[Id],
                        secondInstance.[Id],
                        CASE
                            WHEN instancePair.[Result] IS NOT NULL THEN instancePair.[Result]
                            WHEN instancePair.[FirstInstanceId] IS NULL THEN {Result.TargetOnly.Id}
                            WHEN instancePair.[SecondInstanceId] IS NULL THEN {Result.SourceOnly.Id}
                            WHEN componentSummary.[Result] IS {Result.NotCompare.Id} THEN {Result.NotCompare.Id}
                            WHEN componentSummary.[Result] IS {Result.Diff.Id} THEN {Result.Diff.Id}
                            WHEN propertyResult.[InstanceResultId] IS NULL THEN {Result.Same.Id}
                            ELSE {Result.Diff.Id}
                        END AS Result
                    FROM
                        [InstanceResults] instanceResult
                        JOIN [InstancePairs] instancePair ON instancePair.[Id] = instanceResult.[instancePairId]
                        LEFT JOIN [Instances] firstInstance ON instancePair.[firstInstanceId] = firstInstance.[Id]
                        LEFT JOIN [Instances] secondInstance ON instancePair.[secondInstanceId] = secondInstance.[Id]
                        LEFT JOIN [ComponentSummaries] componentSummary ON
                            firstInstance.[OriginalComponentId] = componentSummary.[FirstComponentId] AND
                            secondInstance.[OriginalComponentId] = componentSummary.[SecondComponentId] 
                        LEFT JOIN (
                            SELECT DISTINCT [InstanceResultId]
                            FROM [InstancePropertyResults]
                            WHERE [Result] IN ({Result.Diff.Id}, {Result.SourceOnly.Id}, {Result.TargetOnly.Id})
                        ) AS propertyResult ON instanceResult.[Id] = propertyResult.[InstanceResultId]
                    WHERE
                        instanceResult.[ConfiguratorFileId] = @fileId", new { fileId });


                //ElementPropertyKeys
                await connection.QueryAsync(@"
                    INSERT INTO [ElementPropertyKeys]
                    SELECT DISTINCT
                        elementResult.[ConfiguratorFileId],
                        elementPair.[FirstElementId],
                        elementPair.[SecondElementId],
                        elementProperty.[Key] AS PropertyKey
                    FROM
                        [ElementPairs] elementPair
                        JOIN [ElementResults] elementResult ON elementPair.[Id] = elementResult.[ElementPairId]
                        JOIN [ElementProperties] elementProperty ON elementPair.[FirstElementId] = elementProperty.[ElementId] OR elementPair.[SecondElementId] = elementProperty.[ElementId]
                    WHERE
                        elementResult.[ConfiguratorFileId] = @fileId", new { fileId });

                //InstancePropertyKeys
                await connection.QueryAsync(@"
                    INSERT INTO [InstancePropertyKeys]
                    SELECT DISTINCT
                        instanceResult.[ConfiguratorFileId],
                        instancePair.[FirstInstanceId],
                        instancePair.[SecondInstanceId],
                        instanceProperty.[Key] AS PropertyKey
                    FROM
                        [InstancePairs] instancePair
                        JOIN [InstanceResults] instanceResult ON instancePair.[Id] = instanceResult.[InstancePairId]
                        JOIN [InstanceProperties] instanceProperty ON instancePair.[FirstInstanceId] = instanceProperty.[InstanceId] OR instancePair.[SecondInstanceId] = instanceProperty.[InstanceId]
                    WHERE
                        instanceResult.[ConfiguratorFileId] = @fileId", new { fileId });
            }
        }

        /// <summary>
        /// Wraps the rebuild in one SQLite transaction on a connection of its own, built from
        /// _connectionString.
        /// </summary>
        public async Task CreateQueryModelInTransaction(Guid configuratorFileId)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                // The connection must be open before BeginTransaction can start a transaction on
                // it.
                connection.Open();

                // If CreateQueryModel throws, Commit is skipped and the transaction is disposed
                // uncommitted, so SQLite rolls back the partial deletes and inserts.
                using (var transaction = connection.BeginTransaction())
                {
                    // Passing this connection makes CreateQueryModel run every statement on the
                    // connection that holds the transaction.
                    await CreateQueryModel(configuratorFileId, connection);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Converts a dynamic value, such as a column read through Dapper, into a nullable Guid.
        /// </summary>
        Guid? ParseNullableGuid(dynamic value)
        {
            // Null yields null. Any other value goes to Guid.Parse, which throws a FormatException
            // for text that is not a valid Guid.
            return value != null ? Guid.Parse(value) : null;
        }
    }
}
