using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace LorreVex.Share.API.Queries;

/// <summary>
/// Hands out the caller's connection when one is given; otherwise opens a SQLite connection on
/// ConnectionString and closes it on dispose.
/// </summary>
public sealed class DbConnectionWrapper : IDisposable
{
    public static string ConnectionString { get; set; } = string.Empty;

    private readonly bool _owned;

    public DbConnection Connection { get; }

    public DbConnectionWrapper(DbConnection? currentDbConnection)
    {
        if (currentDbConnection != null)
        {
            Connection = currentDbConnection;
            return;
        }

        Connection = new SqliteConnection(ConnectionString);
        Connection.Open();
        _owned = true;
    }

    public void Dispose()
    {
        if (_owned)
        {
            Connection.Dispose();
        }
    }
}
