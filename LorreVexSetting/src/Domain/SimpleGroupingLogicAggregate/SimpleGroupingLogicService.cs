namespace LorreVex.Setting.Domain.SimpleGroupingLogicAggregate
{
    /// <summary>
    /// Domain service of the simple grouping logics.
    /// </summary>
    public class SimpleGroupingLogicService
    {
    }
}
