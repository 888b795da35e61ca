/*
 * Event types of element type settings. An event row's EventTypeId holds one of these ids.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.ElementTypeSettingAggregate
{
    public class ElementTypeSettingDomainEventType : Enumeration
    {
        public ElementTypeSettingDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Created is 1 and Updated is 2, both within category 2.
        /// </summary>
        public static ElementTypeSettingDomainEventType Created = new ElementTypeSettingDomainEventType(1, nameof(Created));
        public static ElementTypeSettingDomainEventType Updated = new ElementTypeSettingDomainEventType(2, nameof(Updated));
    }
}
