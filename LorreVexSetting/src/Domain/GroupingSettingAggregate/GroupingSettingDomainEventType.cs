/*
 * Lists the grouping setting event types, ids 1 to 3. An event's EventTypeId is the Id of one of
 * these, and each name is its field name through nameof.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.GroupingSettingAggregate
{
    public class GroupingSettingDomainEventType : Enumeration
    {
        public GroupingSettingDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        public static GroupingSettingDomainEventType Created  = new GroupingSettingDomainEventType(1, nameof(Created));
        public static GroupingSettingDomainEventType Enabled  = new GroupingSettingDomainEventType(2, nameof(Enabled));
        public static GroupingSettingDomainEventType Disabled = new GroupingSettingDomainEventType(3, nameof(Disabled));
    }
}
