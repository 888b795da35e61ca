/*
 * Runs snapshot queries against SQLite with Dapper. Each query uses either a connection opened
 * from this helper's connection string or the connection a context already uses.
 */
using System.Data.Common;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace LorreVex.Setting.Infrastructure.Repositories;

public class SqliteRepositoryHelper : IRepositoryHelper
{
    private readonly string _connectionString;

    public SqliteRepositoryHelper(string connectionString)
    {
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
    }

    /// <summary>
    /// Ids are stored as upper-case text, so they are sent the same way.
    /// </summary>
    public static string ToDbId(Guid id) => id.ToString().ToUpperInvariant();

    public async Task<IEnumerable<string>> QuerySnapshots(string query, object parameters, DbConnection? currentDbConnection = default, DbTransaction? transaction = default)
    {
        // Created only when no connection is passed, and disposed when the method ends. A passed
        // connection is left open or closed as its owner had it, since Dapper closes only a
        // connection it opened itself.
        using var ownConnection = currentDbConnection == null ? new SqliteConnection(_connectionString) : null;
        var rows = await (currentDbConnection ?? ownConnection).QueryAsync<SnapshotRow>(query, parameters, transaction);
        return rows.Select(x => x.Snapshot).ToList();
    }

    public async Task<string?> FindSnapshot(SettingContext context, string query, object parameters)
    {
        // CurrentTransaction is null when no transaction is open, and the query then runs without
        // one.
        var snapshots = await QuerySnapshots(query, parameters, context.Database.GetDbConnection(), context.Database.CurrentTransaction?.GetDbTransaction());
        return snapshots.FirstOrDefault();
    }

    private class SnapshotRow
    {
        public string Snapshot { get; set; }
    }
}
