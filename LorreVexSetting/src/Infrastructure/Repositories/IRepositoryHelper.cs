using System.Data.Common;

namespace LorreVex.Setting.Infrastructure.Repositories;

/// <summary>
/// Runs the snapshot queries of SnapshotQuery for the repositories and the queries.
/// </summary>
public interface IRepositoryHelper
{
    /// <summary>
    /// The Snapshot column of every row; runs on the given connection and transaction, or on a
    /// connection of its own.
    /// </summary>
    Task<IEnumerable<string>> QuerySnapshots(string query, object parameters, DbConnection? currentDbConnection = default, DbTransaction? transaction = default);

    /// <summary>
    /// The first Snapshot the query returns, read inside the context's connection and transaction
    /// so a repository sees what its unit of work has saved; null when there is none.
    /// </summary>
    Task<string?> FindSnapshot(SettingContext context, string query, object parameters);
}
