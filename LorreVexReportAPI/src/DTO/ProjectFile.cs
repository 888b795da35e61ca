/*
 * Models a saved project file: its ids, the validation configuration, and metadata whose version
 * string is checked against the schema version fixed in code. DraftRevisionSet groups four draft
 * references, each a draft id plus a revision number.
 */
namespace LorreVex.Report.API.DTO;

public class DraftRevisionSet
{
    public DraftRevision Validation { get; set; }
    public DraftRevision ExtractionForFirstModel { get; set; }
    public DraftRevision ExtractionForSecondModel { get; set; }
    public DraftRevision CustomizeUtility { get; set; }

    public DraftRevisionSet()
    {
    }

    public DraftRevisionSet(DraftRevision validation, DraftRevision extractionForFirstModel, DraftRevision extractionForSecondModel, DraftRevision customizeUtility)
    {
        Validation = validation;
        ExtractionForFirstModel = extractionForFirstModel;
        ExtractionForSecondModel = extractionForSecondModel;
        CustomizeUtility = customizeUtility;
    }
}

public class DraftRevision
{
    public Guid DraftId { get; set; }

    public int Revision { get; set; }

    public DraftRevision()
    {
    }

    public DraftRevision(Guid draftId, int revision)
    {
        DraftId = draftId;
        Revision = revision;
    }
}

public class ProjectFile
{
    public Guid PreviewMasterId { get; set; }
    public Guid ConfiguratorFileId { get; set; }
    public ValidationConfiguration Configuration { get; set; }
    public ProjectFileMetadata Metadata { get; set; }
}

public class ProjectFileMetadata
{
    public string Version { get; set; }
    public bool PreviewUpdated { get; set; }

    public static string GetSchemaVersion()
    {
        return "1.7.0";
    }

    /// <summary>
    /// Accepts a file whose major.minor is not newer than the schema's; patch and build parts are
    /// ignored. With schema 1.7.0, "1.7.9" and "1.2" pass, while "1.8.0" and "2.0" fail. A null,
    /// single-part or non-numeric string makes the Version constructor throw instead of returning
    /// false.
    /// </summary>
    public static bool IsValidFileVersion(string version)
    {
        var fileVersion = new Version(version);
        var schemaVersion = new Version(GetSchemaVersion());
        if (schemaVersion.Major < fileVersion.Major || (schemaVersion.Major == fileVersion.Major && schemaVersion.Minor < fileVersion.Minor)) {
            return false;
        } else {
            return true;
        }
    }
}
