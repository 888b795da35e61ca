namespace LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;

public interface IGeomDiffResultRepository
{
    void BulkInsert(IEnumerable<GeomDiffResult> geomDiffResults);

    /// <summary>
    /// The results whose owner is the given component pair.
    /// </summary>
    IEnumerable<GeomDiffResult> GetAllInComponent(Guid componentPairId);
}
