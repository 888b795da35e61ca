/*
 * Lists the property extraction setting event types; Created, id 1, is the only one, and its name
 * comes from the field through nameof.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.PropertyExtractionSettingAggregate
{
    public class PropertyExtractionSettingDomainEventType : Enumeration
    {
        public PropertyExtractionSettingDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        public static PropertyExtractionSettingDomainEventType Created = new PropertyExtractionSettingDomainEventType(1, nameof(Created));
    }
}
