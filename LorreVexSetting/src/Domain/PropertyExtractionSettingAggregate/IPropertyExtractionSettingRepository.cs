/*
 * Contract that only adds property extraction settings, returning the added one, under its unit of
 * work.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.PropertyExtractionSettingAggregate
{
    public interface IPropertyExtractionSettingRepository
    {
        IUnitOfWork UnitOfWork { get; }

        PropertyExtractionSetting Add(PropertyExtractionSetting setting);
    }
}
