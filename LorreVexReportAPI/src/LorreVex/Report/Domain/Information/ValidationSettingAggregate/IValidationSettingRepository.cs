namespace LorreVex.Report.Domain.Information.ValidationSettingAggregate;

public interface IValidationSettingRepository
{
    void BulkInsert(IEnumerable<ValidationSetting> validationSettings);

    /// <summary>
    /// The settings in their stored order.
    /// </summary>
    IEnumerable<ValidationSetting> GetAllInConfiguratorFile(Guid configuratorFileId);
}
