/*
 * Reads validation configurations and versioned drafts with Dapper, parsing SQLite's text ids,
 * text dates and long integers into the API's DTO types.
 */
namespace LorreVex.Setting.API.Queries;

using System.Data.Common;
using Dapper;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Infrastructure.Repositories;
using LorreVex.Share.API.Queries;
using LorreVex.Share.Domain;
using Draft = LorreVex.Setting.API.DTO.Draft;

public class SqliteValidationSettingQueries : IValidationSettingQueries
{
    public SqliteValidationSettingQueries(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new ArgumentException(nameof(connectionString));
        }
    }

    public async Task<IEnumerable<ValidationConfigrationSummary>> GetValidationConfigrationSummaries(DbConnection? currentDbConnection = default)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // The inner join leaves out any configuration whose ValidationSettingId has no master row.
        // The version shown is the master's Version column.
        var rows = await connectionMgr.Connection.QueryAsync<dynamic>(@"
            SELECT
              configuration.[Id],
              configuration.[Name],
              configuration.[Comment],
              configuration.[CreatedAt],
              configuration.[ValidationSettingId],
              master.[Version]
            FROM
              [ValidationConfigurations] configuration
              JOIN [ValidationSettingMasters] master ON master.[Id] = configuration.[ValidationSettingId]
            ORDER BY configuration.[CreatedAt]");

        // CreatedAt is stored as text and parsed with DateTime.Parse, which follows the current
        // culture. Version arrives as long and is cast to int.
        return rows.Select(x => new ValidationConfigrationSummary
        {
            Id = Guid.Parse((string)x.Id),
            Name = x.Name,
            Comment = x.Comment,
            CreatedAt = DateTime.Parse((string)x.CreatedAt),
            ValidationSettingId = Guid.Parse((string)x.ValidationSettingId),
            ValidationSettingVersion = (int)(long)x.Version,
        }).ToList();
    }

    public async Task<Draft?> GetDraftOfSpecifiedVersion(Guid masterId, int version, DbConnection? currentDbConnection = default)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // Joins the version row to the draft it was fixed from; if several rows match, only the
        // first is used.
        var row = (await connectionMgr.Connection.QueryAsync<dynamic>(@"
            SELECT
              draft.[Id],
              draft.[MasterId],
              draft.[BaseVersion],
              draft.[Revision],
              draft.[CurrentSequence],
              draft.[State]
            FROM
              [ValidationSettingVersions] version
              JOIN [Drafts] draft ON draft.[Id] = version.[DraftId]
            WHERE
              version.[ValidationSettingMasterId] = @masterId
              AND version.[Version] = @version",
            new { masterId = SqliteRepositoryHelper.ToDbId(masterId), version })).FirstOrDefault();

        // Null both when the master has no such version and when that version's draft row is
        // missing, since the join drops the row.
        if (row == null)
        {
            return null;
        }

        return new Draft
        {
            Id = Guid.Parse((string)row.Id),
            MasterId = Guid.Parse((string)row.MasterId),
            BaseVersion = (int)(long)row.BaseVersion,
            Revision = (int)(long)row.Revision,
            CurrentSequence = (int)(long)row.CurrentSequence,
            State = Enumeration.FromValue<DraftState>((int)(long)row.State).Name,
        };
    }
}
