using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ComparableModel.ModelAggregate;

/// <summary>
/// One of the two CAD models a configurator file compares, as the validator read it.
/// </summary>
public class Model : Entity, IAggregateRoot
{
    public string CadFile { get; private set; }
    public long CadId { get; private set; }
    public long? CadSize { get; private set; }
    public string CadVersion { get; private set; }
    public string ExecutedCadVersion { get; private set; }

    protected Model() { }
    public Model(string cadFile, long cadId, long? cadSize, string cadVersion, string executedCadVersion)
    {
        Id = Guid.NewGuid();
        CadFile = cadFile;
        CadId = cadId;
        CadSize = cadSize;
        CadVersion = cadVersion;
        ExecutedCadVersion = executedCadVersion;
    }
}
