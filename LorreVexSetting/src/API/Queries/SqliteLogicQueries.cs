/*
 * Reads the logic catalogue for the API from SQLite. Catalogue logics come from Logics and
 * LogicParameters, and simple grouping logics come from SimpleGroupingLogics and their parameters.
 * In both cases the logics are read first, then all their parameters in one query, grouped in
 * memory by logic id. Integer columns arrive as long and are cast to int before being turned into
 * enumeration names.
 */
namespace LorreVex.Setting.API.Queries;

using System.Data.Common;
using Dapper;
using LorreVex.Setting.API.DTO;
using LogicCategory = LorreVex.Setting.Domain.LogicAggregate.LogicCategory;
using ParameterType = LorreVex.Setting.Domain.LogicAggregate.ParameterType;
using LorreVex.Share.API.Queries;
using LorreVex.Share.Domain;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

public class SqliteLogicQueries : ILogicQueries
{
    public SqliteLogicQueries(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new ArgumentException(nameof(connectionString));
        }
    }

    /// <summary>
    /// The logics of a category, given by its name; internal logics are not listed.
    /// </summary>
    public Task<IEnumerable<Logic>> GetLogics(string category, DbConnection? currentDbConnection = default)
    {
        // The category arrives as a display name and is resolved with Enumeration.FromDisplayName
        // before its id is used in the query.
        return GetLogics<Logic>(Enumeration.FromDisplayName<LogicCategory>(category), currentDbConnection);
    }

    public async Task<IEnumerable<CompareLogic>> GetCompareLogics(DbConnection? currentDbConnection = default)
    {
        return await GetLogics<CompareLogic>(LogicCategory.Compare, currentDbConnection);
    }

    /// <summary>
    /// The simple grouping logics, each with its user parameters in display order.
    /// </summary>
    public async Task<IEnumerable<Logic>> GetSimpleGroupingLogics(DbConnection? currentDbConnection = default)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var connection = connectionMgr.Connection;

        // Rows are ordered by the numeric TargetType id, then by DisplayName, so the list follows
        // enumeration order rather than the target type's name.
        var logics = (await connection.QueryAsync<dynamic>(@"
            SELECT [Id], [TargetType], [DisplayName], [Description]
            FROM [SimpleGroupingLogics]
            ORDER BY [TargetType], [DisplayName]")).ToList();
        var parameters = (await connection.QueryAsync<dynamic>(@"
            SELECT [SimpleGroupingLogicId], [DisplayName], [DefaultValue], [DisplayOrder], [ValueType]
            FROM [SimpleGroupingLogicParameters]
            ORDER BY [DisplayOrder]")).ToLookup(x => (string)x.SimpleGroupingLogicId);

        // Simple grouping logics have no category, function name, default flag, parameter name or
        // parameter type, so those members stay at their defaults, and every parameter is marked
        // as user-editable. Ids are stored as text, and Guid.Parse throws on text that is not a
        // GUID.
        return logics.Select(x => new Logic
        {
            Id = Guid.Parse((string)x.Id),
            TargetType = Enumeration.FromValue<ValueType>((int)(long)x.TargetType).Name,
            DisplayName = x.DisplayName,
            Description = x.Description,
            Parameters = parameters[(string)x.Id].Select(p => new LogicParameter
            {
                DisplayName = p.DisplayName,
                DefaultValue = p.DefaultValue,
                Order = (int)(long)p.DisplayOrder,
                ValueType = Enumeration.FromValue<ValueType>((int)(long)p.ValueType).Name,
                IsUserEditable = true,
            }).ToList(),
        }).ToList();
    }

    /// <summary>
    /// The new() constraint lets this one reader build either Logic or CompareLogic, which differ
    /// only in type.
    /// </summary>
    private static async Task<IEnumerable<T>> GetLogics<T>(LogicCategory category, DbConnection? currentDbConnection) where T : Logic, new()
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var connection = connectionMgr.Connection;

        var logics = (await connection.QueryAsync<dynamic>(@"
            SELECT [Id], [TargetType], [DisplayName], [FunctionName], [Description], [IsDefault]
            FROM [Logics]
            WHERE [Category] = @category AND [IsInternal] = 0
            ORDER BY [TargetType], [DisplayName]", new { category = category.Id })).ToList();
        // Parameters are filtered by category only, so those of internal logics also land in the
        // lookup, but no listed logic asks for them. Because of SELECT parameter.*, the column
        // names must match the members read below.
        var parameters = (await connection.QueryAsync<dynamic>(@"
            SELECT parameter.*
            FROM [LogicParameters] parameter JOIN [Logics] logic ON logic.[Id] = parameter.[LogicId]
            WHERE logic.[Category] = @category
            ORDER BY parameter.[Order]", new { category = category.Id })).ToLookup(x => (string)x.LogicId);

        // IsDefault and IsUserEditable are compared against 0 because SQLite keeps booleans as
        // integers, so any non-zero value counts as true.
        return logics.Select(x => new T
        {
            Id = Guid.Parse((string)x.Id),
            Category = category.Name,
            TargetType = Enumeration.FromValue<ValueType>((int)(long)x.TargetType).Name,
            DisplayName = x.DisplayName,
            FunctionName = x.FunctionName,
            Description = x.Description,
            IsDefault = x.IsDefault != 0,
            Parameters = parameters[(string)x.Id].Select(p => new LogicParameter
            {
                DisplayName = p.DisplayName,
                ParameterName = p.ParameterName,
                ParameterType = Enumeration.FromValue<ParameterType>((int)(long)p.ParameterType).Name,
                ValueType = Enumeration.FromValue<ValueType>((int)(long)p.ValueType).Name,
                IsUserEditable = p.IsUserEditable != 0,
                Order = (int)(long)p.Order,
                DefaultValue = p.DefaultValue,
            }).ToList(),
        }).ToList();
    }
}
