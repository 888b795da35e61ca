using LorreVex.Setting.Domain.Common;

namespace LorreVex.Setting.Domain.ValidationSettingMasterAggregate
{
    /// <summary>
    /// Versions of the validation settings (type, mapping, grouping, comparing settings and
    /// category filters) of one configuration.
    /// </summary>
    public class ValidationSettingMaster : VersionedMaster
    {
        public string AsfalisVersion { get; private set; }
        public string CadId { get; private set; }
        public string BoilerPartId { get; private set; }
        public string Name { get; private set; }
        public string Comment { get; private set; }

        protected ValidationSettingMaster() { }
        public ValidationSettingMaster(string asfalisVersion, string cadId, string boilerPartId, string name, string comment)
        {
            AsfalisVersion = asfalisVersion;
            CadId = cadId;
            BoilerPartId = boilerPartId;
            Name = name;
            Comment = comment;
        }
    }
}
