/*
 * Lists the mapping setting event types. Created is id 1 and Updated is id 2, which also covers
 * enabling and disabling; names follow the field names.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.MappingSettingAggregate
{
    public class MappingSettingDomainEventType : Enumeration
    {
        public MappingSettingDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        public static MappingSettingDomainEventType Created = new MappingSettingDomainEventType(1, nameof(Created));
        public static MappingSettingDomainEventType Updated = new MappingSettingDomainEventType(2, nameof(Updated));
    }
}
