/*
 * Reads the summary rows of one configurator file from an SQLite database. It can narrow them to
 * one ordered pair of components and to one element type. Each row joins its first and second
 * element ids to the Elements table to pick up names, ids, bounding boxes and reference planes.
 * The rows come back as ElementSummary objects, with the numeric result code turned into its name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using LorreVex.Report.API.DTO;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.API.Queries;
using LorreVex.Share.Domain;
using Dapper;

namespace LorreVex.Report.API.Queries;

public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries {
    /// <summary>
    /// Builds the WHERE clause by splicing in fixed filter fragments and sends every value as a
    /// Dapper parameter, so no caller text enters the SQL itself.
    /// </summary>
    public async Task<IEnumerable<ElementSummary>> GetElementSummaries(
        Guid configuratorFileId, Guid firstComponentId, Guid secondComponentId, string elementType,
        DbConnection currentDbConnection = null) {
        // Matches the pair by position: if a row stores the two components in the other order, it
        // does not match.
        string componentFilter = @"
                AND summary.[FirstComponentId] = @firstComponentId
                AND summary.[SecondComponentId] = @secondComponentId";
        string elementTypeFilter = "AND summary.[ElementType] = @elementType";

        // Both ids empty turns the component filter off. Exactly one empty id throws; for example,
        // a set first id with Guid.Empty as the second fails before any query runs.
        if (firstComponentId == Guid.Empty && secondComponentId == Guid.Empty)
            componentFilter = "";
        else if (firstComponentId == Guid.Empty || secondComponentId == Guid.Empty)
            throw new Exception("Parameters firstComponentId or secondComponentId are invalid.");

        // A null, empty or whitespace-only type turns off the type filter; any other value must
        // match exactly.
        if (String.IsNullOrWhiteSpace(elementType)) elementTypeFilter = "";

        // The wrapper is disposed when the method exits; Dapper buffers QueryAsync rows by
        // default, so the later lazy mapping works on rows already read.
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // Guids are passed as upper-case strings, so stored ids must be upper-case text to compare
        // equal. The LEFT JOINs keep summary rows whose element id has no match and leave that
        // element's columns null.
        var results = await connectionMgr.Connection.QueryAsync(
            $@"
                    SELECT
                      [FirstElementId],
                      [SecondElementId],
                      [ElementType],
                      first.[Name] AS FirstElementName,
                      second.[Name] AS SecondElementName,
                      first.[EnfId] AS FirstElementEnfId,
                      second.[EnfId] AS SecondElementEnfId,
                      first.[CadId] AS FirstElementCadId,
                      second.[CadId] AS SecondElementCadId,
                      summary.[FirstComponentId] AS FirstOwnerComponentId,
                      summary.[SecondComponentId] AS SecondOwnerComponentId,
                      first.[BoundingBox] As FirstElementBoundingBox,
                      second.[BoundingBox] As SecondElementBoundingBox,
                      first.[ReferencePlane] As FirstElementReferencePlane,
                      second.[ReferencePlane] As SecondElementReferencePlane,
                      summary.[ElementResultId],
                      [Result]
                    FROM
                      [ElementSummaries] summary
                      LEFT JOIN [Elements] first ON summary.[FirstElementId] = first.[Id]
                      LEFT JOIN [Elements] second ON summary.[SecondElementId] = second.[Id]
                    WHERE
                      summary.[ConfiguratorFileId] = @configuratorFileId
                      {componentFilter}
                      {elementTypeFilter}
                    ",
            new {
                configuratorFileId = configuratorFileId.ToString().ToUpper(),
                firstComponentId = firstComponentId.ToString().ToUpper(),
                secondComponentId = secondComponentId.ToString().ToUpper(),
                elementType
            });

        // The mapping is deferred and runs on each enumeration; the Result column is cast to int
        // and looked up through Enumeration.FromValue.
        return results.Select(x => new ElementSummary {
            ElementType         = x.ElementType,
            FirstElementId      = x.FirstElementId,
            SecondElementId     = x.SecondElementId,
            FirstElementName    = x.FirstElementName,
            SecondElementName   = x.SecondElementName,
            FirstElementEnfId   = x.FirstElementEnfId,
            SecondElementEnfId  = x.SecondElementEnfId,
            FirstElementCadId   = x.FirstElementCadId,
            SecondElementCadId  = x.SecondElementCadId,
            FirstOwnerComponentId = x.FirstOwnerComponentId,
            SecondOwnerComponentId = x.SecondOwnerComponentId,
            FirstElementBoundingBox = x.FirstElementBoundingBox,
            SecondElementBoundingBox = x.SecondElementBoundingBox,
            FirstElementReferencePlane = x.FirstElementReferencePlane,
            SecondElementReferencePlane = x.SecondElementReferencePlane,
            ElementResultId     = x.ElementResultId,
            Result              = Enumeration.FromValue<Result>((int)x.Result).Name
        });
    }
}
