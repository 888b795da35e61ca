namespace LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;

public interface IBrepAttrResultRepository
{
    void BulkInsert(IEnumerable<BrepAttrResult> brepAttrResults);

    /// <summary>
    /// The results whose owner is the given component pair.
    /// </summary>
    IEnumerable<BrepAttrResult> GetAllInComponent(Guid componentPairId);
}
