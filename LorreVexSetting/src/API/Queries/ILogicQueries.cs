/*
 * Async query contract for logics: filtered by category, compare logics, and simple grouping
 * logics, each with an optional existing DbConnection.
 */
namespace LorreVex.Setting.API.Queries;

using System.Data.Common;
using Dapper;
using LorreVex.Setting.API.DTO;

public interface ILogicQueries
{
    Task<IEnumerable<Logic>> GetLogics(string category, DbConnection? currentDbConnection = default);

    Task<IEnumerable<CompareLogic>> GetCompareLogics(DbConnection? currentDbConnection = default);

    Task<IEnumerable<Logic>> GetSimpleGroupingLogics(DbConnection? currentDbConnection = default);
}
