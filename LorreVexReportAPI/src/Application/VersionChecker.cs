/*
 * Compares a stored version with others through System.Version, where 1.2 counts as less than
 * 1.2.0; a malformed string throws.
 */
namespace LorreVex.Report.API.Application;

public class VersionChecker
{
    private readonly Version _importVersion;

    public VersionChecker(string version)
    {
        this._importVersion = new Version(version);
    }

    public bool IsLessThan(string version)
    {
        return this._importVersion < new Version(version);
    }

    public bool IsGreaterThanOrEqualTo(string version)
    {
        return !this.IsLessThan(version);
    }
}
