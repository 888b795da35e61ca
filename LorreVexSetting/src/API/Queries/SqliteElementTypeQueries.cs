/*
 * Lists the element types with their property keys. It runs two queries, one for types ordered by
 * Key and one for properties ordered by Index, and joins them in memory through a lookup on the
 * type id.
 */
namespace LorreVex.Setting.API.Queries;

using System.Data.Common;
using Dapper;
using LorreVex.Setting.API.DTO;
using LorreVex.Share.API.Queries;

public class SqliteElementTypeQueries : IElementTypeQueries
{
    public SqliteElementTypeQueries(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new ArgumentException(nameof(connectionString));
        }
    }

    /// <summary>
    /// The registered element types with their property keys in order.
    /// </summary>
    public async Task<IEnumerable<ElementType>> GetElementTypes(DbConnection? currentDbConnection = default)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var connection = connectionMgr.Connection;

        var types = await connection.QueryAsync<dynamic>("SELECT [Id], [Key], [Name] FROM [ElementTypes] ORDER BY [Key]");
        var properties = (await connection.QueryAsync<dynamic>(
            "SELECT [ElementTypeId], [Key] FROM [ElementTypeProperties] ORDER BY [Index]")).ToLookup(x => (string)x.ElementTypeId);

        // A type with no property rows gets an empty list, since a lookup returns an empty group
        // for a missing key. ToLookup keeps each group in the Index order of the query.
        return types.Select(x => new ElementType
        {
            Key = x.Key,
            Name = x.Name,
            Properties = properties[(string)x.Id].Select(p => (string)p.Key).ToList(),
        }).ToList();
    }
}
