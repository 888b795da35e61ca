using LorreVex.Report.Domain.Type;

namespace LorreVex.Report.Domain.Compare.ElementResultAggregate;

/// <summary>
/// The outcome for one property of an element pair; UsingEnf tells that the validator compared it
/// through the neutral format.
/// </summary>
public class ElementPropertyResult
{
    public Guid Id { get; private set; }
    public string Key { get; private set; }
    public Result Result { get; private set; }
    public bool UsingEnf { get; private set; }

    protected ElementPropertyResult() { }
    public ElementPropertyResult(string key, Result result, bool usingEnf)
    {
        Id = Guid.NewGuid();
        Key = key;
        Result = result;
        UsingEnf = usingEnf;
    }
}
