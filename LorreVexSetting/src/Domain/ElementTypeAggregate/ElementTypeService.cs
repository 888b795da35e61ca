namespace LorreVex.Setting.Domain.ElementTypeAggregate
{
    /// <summary>
    /// Domain service of the element types.
    /// </summary>
    public class ElementTypeService
    {
    }
}
