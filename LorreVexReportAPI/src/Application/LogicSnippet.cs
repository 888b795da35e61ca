/*
 * Carries one logic snippet text, possibly null, for a property key.
 */
using Microsoft.Extensions.Logging;

namespace LorreVex.Report.API.Application;

public class LogicSnippet
{
    public string PropertyKey{ get; set; } = default!;
    public string? Snippet { get; set; }
}
