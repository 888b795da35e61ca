/*
 * Names the two element extraction setting events, Created with id 1 and Updated with id 2, as
 * Enumeration values whose ids the events write into their headers.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.ElementExtractionSettingAggregate
{
    public class ElementExtractionSettingDomainEventType : Enumeration
    {
        public ElementExtractionSettingDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        public static ElementExtractionSettingDomainEventType Created = new ElementExtractionSettingDomainEventType(1, nameof(Created));
        public static ElementExtractionSettingDomainEventType Updated = new ElementExtractionSettingDomainEventType(2, nameof(Updated));
    }
}
