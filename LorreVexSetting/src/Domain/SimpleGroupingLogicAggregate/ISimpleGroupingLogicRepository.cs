namespace LorreVex.Setting.Domain.SimpleGroupingLogicAggregate
{
    /// <summary>
    /// Repository of the simple grouping logics.
    /// </summary>
    public interface ISimpleGroupingLogicRepository
    {
    }
}
