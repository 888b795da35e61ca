using LorreVex.Setting.Domain.Common;

namespace LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate
{
    /// <summary>
    /// Versions of the customize utility (customize_utility.rb) of one configuration.
    /// </summary>
    public class CustomizeUtilityMaster : VersionedMaster
    {
    }
}
