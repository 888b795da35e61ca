/*
 * Lists the four kinds of comparing setting events, with ids 1 to 4. Each event class reports its
 * kind's id as EventTypeId, and since all of them share one category, this id alone tells a
 * created, updated, enabled or disabled event apart.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.ComparingSettingAggregate
{
    public class ComparingSettingDomainEventType : Enumeration
    {
        public ComparingSettingDomainEventType(int id, string name)
            : base(id, name)
        {
        }

        public static ComparingSettingDomainEventType Created  = new ComparingSettingDomainEventType(1, nameof(Created));
        public static ComparingSettingDomainEventType Updated  = new ComparingSettingDomainEventType(2, nameof(Updated));
        public static ComparingSettingDomainEventType Enabled  = new ComparingSettingDomainEventType(3, nameof(Enabled));
        public static ComparingSettingDomainEventType Disabled = new ComparingSettingDomainEventType(4, nameof(Disabled));
    }
}
