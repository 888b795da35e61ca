namespace LorreVex.Setting.API.Queries;

using System.Data.Common;
using LorreVex.Setting.API.DTO;

public interface IValidationSettingQueries
{
    /// <summary>
    /// Every configuration, oldest first.
    /// </summary>
    Task<IEnumerable<ValidationConfigrationSummary>> GetValidationConfigrationSummaries(DbConnection? currentDbConnection = default);

    /// <summary>
    /// The draft that was fixed as the given version of a validation setting master; null when the
    /// master has no such version.
    /// </summary>
    Task<Draft?> GetDraftOfSpecifiedVersion(Guid masterId, int version, DbConnection? currentDbConnection = default);
}
