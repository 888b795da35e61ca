namespace LorreVex.Report.API.Queries;

using Dapper;
using LorreVex.Report.API.DTO;
using LorreVex.Share.API.Queries;
using System.Data;
using System.Data.Common;

/// <summary>
/// Sqlite implementation of IConfiguratorFileQueries
/// </summary>
public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries
{

    /// <summary>
    /// Gets all elements from database with specific ComponentId
    /// </summary>
    /// <param name="componentId">component id</param>
    /// <param name="currentDbConnection">the caller's connection when called within a transaction; null to open one of its own</param>
    public async Task<IEnumerable<Element>> GetElements(Guid componentId, DbConnection? currentDbConnection = null)
    {
        // DbConnectionWrapper hands out the caller's connection when one is given, and otherwise
        // opens its own and closes it on dispose; a caller inside a transaction passes its own
        // connection so these reads share it.
        using (var connectionMgr = new DbConnectionWrapper(currentDbConnection))
        {
            DbConnection dbConnection = connectionMgr.Connection;
            // The id is sent as upper-case text, so the match only works if OwnerComponentId is
            // stored as upper-case GUID text; a lower-case stored value would return no rows.
            var elements = await dbConnection.QueryAsync<dynamic>(
                @"
                    SELECT
                      element.[Id],
                      element.[CadId],
                      element.[Type],
                      element.[Name],
                      element.[BoundingBox],
                      element.[ReferencePlane]
                    FROM
                      [Elements] element
                    WHERE
                      element.[OwnerComponentId] = @componentId",
                    new { componentId = componentId.ToString().ToUpper() });


            // ToList materialises the rows before the using block ends, so callers never enumerate
            // after the wrapper is disposed. No matching rows gives an empty list, not null.
            return elements.Select(element => new Element
            {
                Id = element.Id,
                CadId = element.CadId,
                ElementType = element.Type,
                Name = element.Name,
                BoundingBox = element.BoundingBox,
                ReferencePlane = element.ReferencePlane
            }).ToList();
        }
    }

    /// <summary>
    /// Gets all the properties of  a given element from the database with a specific ElementId
    /// </summary>
    /// <param name="elementId">element id</param>
    /// <param name="currentDbConnection">the caller's connection when called within a transaction; null to open one of its own</param>
    public async Task<IEnumerable<Property>> GetProperties(Guid elementId, DbConnection? currentDbConnection = null)
    {
        using (var connectionMgr = new DbConnectionWrapper(currentDbConnection))
        {
            DbConnection dbConnection = connectionMgr.Connection;
            // The inner JOIN returns nothing both when the element has no properties and when the
            // element id does not exist; callers cannot tell these apart.
            var properties = await dbConnection.QueryAsync<dynamic>(
                @"
                    SELECT
                      property.[Key] AS [PropertyKey],
                      property.[Value] AS [Value],
                      property.[DisplayValue] AS [DisplayValue],
                      property.[ValueType] AS [ValueType],
                      property.[Category] AS [Category]
                    FROM
                      [Elements] element
                      JOIN [ElementProperties] property ON element.[Id] = property.[ElementId]
                    WHERE
                      element.[Id] = @elementId",
                    new { elementId = elementId.ToString().ToUpper() });

            // Key is aliased to PropertyKey in the query, because the dynamic row is read by the
            // column's alias name.
            return properties.Select(property => new Property
            {
                PropertyKey = property.PropertyKey,
                Value = property.Value,
                DisplayValue = property.DisplayValue,
                ValueType = property.ValueType,
                Category = property.Category
            }).ToList();
        }
    }
}
