namespace LorreVex.Share.Domain;

/// <summary>
/// Commits what the repositories sharing it have staged, domain events included.
/// </summary>
public interface IUnitOfWork : IDisposable
{
    Task<bool> SaveEntitiesAsync(CancellationToken cancellationToken = default);
}
