using LorreVex.Report.Domain.Type;

namespace LorreVex.Report.Domain.Compare.InstanceResultAggregate;

/// <summary>
/// The outcome for one property of an instance pair.
/// </summary>
public class InstancePropertyResult
{
    public Guid Id { get; private set; }
    public string Key { get; private set; }
    public Result Result { get; private set; }

    protected InstancePropertyResult() { }
    public InstancePropertyResult(string key, Result result)
    {
        Id = Guid.NewGuid();
        Key = key;
        Result = result;
    }
}
