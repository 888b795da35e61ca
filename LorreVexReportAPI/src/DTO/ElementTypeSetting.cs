/*
 * Marks one element type, by name, as enabled or disabled.
 */
namespace LorreVex.Report.API.DTO;

public class ElementTypeSetting
{
    public string ElementType { get; set; }

    public bool IsEnabled { get; set; }
}
