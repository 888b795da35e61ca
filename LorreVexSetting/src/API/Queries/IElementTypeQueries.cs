/*
 * Async query contract for element types, with an optional existing DbConnection.
 */
namespace LorreVex.Setting.API.Queries;

using System.Data.Common;
using Dapper;
using LorreVex.Setting.API.DTO;

public interface IElementTypeQueries
{
    Task<IEnumerable<ElementType>> GetElementTypes(DbConnection? currentDbConnection = default);
}
