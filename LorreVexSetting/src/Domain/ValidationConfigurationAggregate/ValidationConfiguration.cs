/*
 * A validation configuration records a name, a comment, a UTC creation time and the ids of the
 * masters it was built from. The validation setting master and both extraction setting masters are
 * required when the configuration is constructed. The customize utility master and the parameter
 * file master are attached afterwards through their setters.
 */
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Share.Domain;
using System;

namespace LorreVex.Setting.Domain.ValidationConfigurationAggregate
{
    /// <summary>
    /// One configuration: the validation setting master, an extraction setting master for each
    /// model, the customize utility master and, when one was given, the parameter file master.
    /// </summary>
    public class ValidationConfiguration : Entity, IAggregateRoot
    {
        public string Name { get; private set; }
        public string Comment { get; private set; }
        public DateTime CreatedAt { get; private set; }
        public Guid ValidationSettingId { get; private set; }
        public Guid FirstModelExtractionSettingId { get; private set; }
        public Guid SecondModelExtractionSettingId { get; private set; }
        /// <summary>
        /// Null until SetCustomizeUtility is called; ParameterFileId likewise stays null until
        /// SetParameterFile is called.
        /// </summary>
        public Guid? CustomizeUtilityId { get; private set; }
        public Guid? ParameterFileId { get; private set; }

        protected ValidationConfiguration() { }
        public ValidationConfiguration(string name, string comment, ValidationSettingMaster validationSettingMaster,
            ExtractionSettingMaster firstModelExtractionSettingMaster, ExtractionSettingMaster secondModelExtractionSettingMaster)
        {
            // The id is made here rather than by the database, so it is known before the entity is
            // saved.
            Id = Guid.NewGuid();
            Name = name;
            Comment = comment;
            CreatedAt = DateTime.UtcNow;
            // Only the ids of the masters are kept; a null master argument fails here with a
            // NullReferenceException.
            ValidationSettingId = validationSettingMaster.Id;
            FirstModelExtractionSettingId = firstModelExtractionSettingMaster.Id;
            SecondModelExtractionSettingId = secondModelExtractionSettingMaster.Id;
        }

        public void SetCustomizeUtility(CustomizeUtilityMaster master)
        {
            // Replaces any earlier id; no member of this class sets it back to null.
            CustomizeUtilityId = master.Id;
        }

        public void SetParameterFile(ParameterFileMaster master)
        {
            ParameterFileId = master.Id;
        }
    }
}
