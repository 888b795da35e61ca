using LorreVex.Setting.Domain.Common;

namespace LorreVex.Setting.Domain.ExtractionSettingMasterAggregate
{
    /// <summary>
    /// Versions of the extraction settings (element and property extraction) for one model side.
    /// </summary>
    public class ExtractionSettingMaster : VersionedMaster
    {
        public string AsfalisVersion { get; private set; }
        public string CadId { get; private set; }
        public string Name { get; private set; }
        public string Comment { get; private set; }

        protected ExtractionSettingMaster() { }
        public ExtractionSettingMaster(string asfalisVersion, string cadId, string name, string comment)
        {
            AsfalisVersion = asfalisVersion;
            CadId = cadId;
            Name = name;
            Comment = comment;
        }
    }
}
