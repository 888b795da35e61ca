using LorreVex.Setting.Domain.Common;

namespace LorreVex.Setting.Domain.ParameterFileMasterAggregate
{
    /// <summary>
    /// Versions of the validator's parameter file (cadvalidator.prm) of one configuration.
    /// </summary>
    public class ParameterFileMaster : VersionedMaster
    {
    }
}
