/*
 * Builds SQL text that reads settings snapshots for one draft, merging snapshots saved under
 * earlier versions of the same master with the draft's own snapshots. Each public method maps its
 * target enum to a version table, a master-id column and a snapshot table, asks
 * GetRevisionCondition for the revision bound, and interpolates all of these into a fixed query.
 * The Find methods return at most one row for one key, and the Search methods return the newest
 * row for each key. Nothing is executed or stored here; the caller must bind @draftId, the key
 * parameters the chosen query names, and @revision when specifyRevision is true.
 */
using System;

namespace LorreVex.Setting.Infrastructure.Queries;

/// <summary>
/// Holds no fields, so every call builds a fresh string from its arguments alone and calls need no
/// order.
/// </summary>
public class SnapshotQuery
{
    /// <summary>
    /// Chooses the snapshot table and also the version history: Extraction reads the extraction
    /// history, and Validation reads the validation history.
    /// </summary>
    public enum TargetElementSetting
    {
        Validation,
        Extraction,
    }

    /// <summary>
    /// Each member names its own snapshot table, but only Extraction switches to the extraction
    /// version history; Mapping, Grouping and Comparing all share the validation history.
    /// </summary>
    public enum TargetPropertySetting
    {
        Mapping,
        Grouping,
        Comparing,
        Extraction,
    }

    /// <summary>
    /// Has one member, so any other value cast into this enum makes the builders below throw.
    /// </summary>
    public enum TargetUniqueKeySetting
    {
        CategoryComparisonFilter,
    }


    /// <summary>
    /// Without a chosen revision the bound is the draft's own Revision plus one, so a draft at
    /// revision 4 sees snapshots up to revision 5.
    /// </summary>
    private static string GetRevisionCondition(bool specifyRevision) =>
        $"snapshot.[Revision] <= {(specifyRevision ? "@revision" : "draft.[Revision] + 1")}";


    /// <summary>
    /// Returns the single newest snapshot for one element type; no row means no snapshot exists
    /// within the bounds.
    /// </summary>
    public static string MakeFindElementSettingSnapshotQueryString(TargetElementSetting target, bool specifyRevision)
    {
        // Only Extraction reads the extraction version history; every other target uses the
        // validation history.
        var versionTable = target == TargetElementSetting.Extraction ? "ExtractionSettingVersions" : "ValidationSettingVersions";
        // The master-id column must come from the same choice as the version table, because each
        // history table links to the draft's MasterId through its own column.
        var masterIdColumn = target == TargetElementSetting.Extraction ? "ExtractionSettingMasterId" : "ValidationSettingMasterId";
        // An undefined enum value throws here instead of producing SQL with an empty table name.
        var snapshotTable = target switch
        {
            TargetElementSetting.Validation => "ElementTypeSettingSnapshots",
            TargetElementSetting.Extraction => "ElementExtractionSettingSnapshots",
            _ => throw new InvalidOperationException(),
        };
        // With specifyRevision set to true, @revision bounds only the draft's own snapshots; for
        // @revision = 2 the draft rows at revisions 1 and 2 stay and revision 3 drops out.
        // Snapshots from saved versions carry no revision bound, and within one version the ORDER
        // BY keeps the highest Revision.
        var revisionCondition = GetRevisionCondition(specifyRevision);

        // The first branch takes snapshots saved with versions up to the base version; the second
        // takes the draft's own snapshots, labelled BaseVersion + 1 so they outrank every saved
        // version. For base version 3 a draft snapshot sorts as version 4 and wins over version 3.
        // UNION also drops exact duplicate rows.
        return $@"
                SELECT [Snapshot]
                FROM
                  (SELECT 
                    version.[Version],
                    snapshot.[Revision],
                    snapshot.[Snapshot]
                  FROM
                    [Drafts] draft
                    JOIN [{versionTable}] version ON version.[{masterIdColumn}] = draft.[MasterId]
                    JOIN [{snapshotTable}] snapshot ON version.[DraftId] = snapshot.[DraftId]
                  WHERE
                    draft.[Id] = @draftId
                    AND version.[Version] <= draft.[BaseVersion]
                    AND snapshot.[ElementType] = @typeKey
                  UNION SELECT
                    draft.[BaseVersion] + 1 AS Version,
                    snapshot.[Revision],
                    snapshot.[Snapshot]
                  FROM
                    [Drafts] draft
                    JOIN [{snapshotTable}] snapshot ON draft.[Id] = snapshot.[DraftId]
                  WHERE
                    snapshot.[DraftId] = @draftId
                    AND {revisionCondition}
                    AND snapshot.[ElementType] = @typeKey
                )
                ORDER BY
                  Version DESC, Revision DESC LIMIT 1";
    }

    /// <summary>
    /// Same lookup as the element query, narrowed to one property of one element type.
    /// </summary>
    public static string MakeFindPropertySettingSnapshotQueryString(TargetPropertySetting target, bool specifyRevision)
    {
        // Uses the same history pairing as the element query, so a new property target that needs
        // the extraction history must be added to both conditionals here.
        var versionTable = target == TargetPropertySetting.Extraction ? "ExtractionSettingVersions" : "ValidationSettingVersions";
        var masterIdColumn = target == TargetPropertySetting.Extraction ? "ExtractionSettingMasterId" : "ValidationSettingMasterId";
        // An undefined enum value throws before any SQL is built, as in the element query.
        var snapshotTable = target switch
        {
            TargetPropertySetting.Mapping => "MappingSettingSnapshots",
            TargetPropertySetting.Grouping => "GroupingSettingSnapshots",
            TargetPropertySetting.Comparing => "ComparingSettingSnapshots",
            TargetPropertySetting.Extraction => "PropertyExtractionSettingSnapshots",
            _ => throw new InvalidOperationException(),
        };
        // Only the draft branch uses this bound; rows from saved versions are limited by
        // BaseVersion instead.
        var revisionCondition = GetRevisionCondition(specifyRevision);

        // The property filter appears in both UNION branches; if it were left out of either one,
        // snapshots of other properties of the same element type could outrank the wanted one in
        // the ORDER BY.
        return $@"
                SELECT [Snapshot]
                FROM
                  (SELECT 
                    version.[Version],
                    snapshot.[Revision],
                    snapshot.[Snapshot]
                  FROM
                    [Drafts] draft
                    JOIN [{versionTable}] version ON version.[{masterIdColumn}] = draft.[MasterId]
                    JOIN [{snapshotTable}] snapshot ON version.[DraftId] = snapshot.[DraftId]
                  WHERE
                    draft.[Id] = @draftId
                    AND version.[Version] <= draft.[BaseVersion]
                    AND snapshot.[ElementType] = @typeKey
                    AND snapshot.[Property] = @propertyKey
                  UNION SELECT
                    draft.[BaseVersion] + 1 AS Version,
                    snapshot.[Revision],
                    snapshot.[Snapshot]
                  FROM
                    [Drafts] draft
                    JOIN [{snapshotTable}] snapshot ON draft.[Id] = snapshot.[DraftId]
                  WHERE
                    snapshot.[DraftId] = @draftId
                    AND {revisionCondition}
                    AND snapshot.[ElementType] = @typeKey
                    AND snapshot.[Property] = @propertyKey
                )
                ORDER BY
                  Version DESC, Revision DESC LIMIT 1";
    }

    /// <summary>
    /// Unique-key snapshots only ever come from the validation version history.
    /// </summary>
    public static string MakeFindUniqueKeySnapshotQueryString(TargetUniqueKeySetting target, bool specifyRevision)
    {
        // The target does not affect the history tables, so every unique-key target joins through
        // the validation master id.
        var versionTable = "ValidationSettingVersions";
        var masterIdColumn = "ValidationSettingMasterId";
        // CategoryComparisonFilter is the only mapped value; any other value throws.
        var snapshotTable = target switch
        {
            TargetUniqueKeySetting.CategoryComparisonFilter => "CategoryComparisonFilterSnapshots",
            _ => throw new InvalidOperationException(),
        };
        // Works as in the other builders: @revision must be bound only when specifyRevision is
        // true.
        var revisionCondition = GetRevisionCondition(specifyRevision);

        // Matches on UniqueKey instead of ElementType, so the caller binds @uniqueKey and no
        // @typeKey or @propertyKey. The ordering and LIMIT 1 behave as in the element query.
        return $@"
                SELECT [Snapshot]
                FROM
                  (SELECT 
                    version.[Version],
                    snapshot.[Revision],
                    snapshot.[Snapshot]
                  FROM
                    [Drafts] draft
                    JOIN [{versionTable}] version ON version.[{masterIdColumn}] = draft.[MasterId]
                    JOIN [{snapshotTable}] snapshot ON version.[DraftId] = snapshot.[DraftId]
                  WHERE
                    draft.[Id] = @draftId
                    AND version.[Version] <= draft.[BaseVersion]
                    AND snapshot.[UniqueKey] = @uniqueKey
                  UNION SELECT
                    draft.[BaseVersion] + 1 AS Version,
                    snapshot.[Revision],
                    snapshot.[Snapshot]
                  FROM
                    [Drafts] draft
                    JOIN [{snapshotTable}] snapshot ON draft.[Id] = snapshot.[DraftId]
                  WHERE
                    snapshot.[DraftId] = @draftId
                    AND {revisionCondition}
                    AND snapshot.[UniqueKey] = @uniqueKey
                )
                ORDER BY
                  Version DESC, Revision DESC LIMIT 1";
    }

    /// <summary>
    /// Returns the newest snapshot for each element type: row_number ranks rows inside each type by
    /// Version then Revision, and only rank 1 is kept.
    /// </summary>
    public static string MakeSearchElementSettingSnapshotQueryString(TargetElementSetting target, bool specifyRevision)
    {
        // The history choice and the table switch match MakeFindElementSettingSnapshotQueryString,
        // so the single and bulk reads see the same rows.
        var versionTable = target == TargetElementSetting.Extraction ? "ExtractionSettingVersions" : "ValidationSettingVersions";
        var masterIdColumn = target == TargetElementSetting.Extraction ? "ExtractionSettingMasterId" : "ValidationSettingMasterId";
        var snapshotTable = target switch
        {
            TargetElementSetting.Validation => "ElementTypeSettingSnapshots",
            TargetElementSetting.Extraction => "ElementExtractionSettingSnapshots",
            _ => throw new InvalidOperationException(),
        };
        // When the bound comes from the draft row, each draft snapshot row is tested against its
        // own draft's Revision plus one.
        var revisionCondition = GetRevisionCondition(specifyRevision);

        // Neither branch filters on ElementType, so every type that has a snapshot in the history
        // or the draft gets one row. For example, if type A has saved version 2 and a draft
        // snapshot at revision 3 (sorted as BaseVersion + 1), the draft row ranks first. Type B,
        // with only saved versions 1 and 2, returns its version 2 snapshot. ElementType is carried
        // through the UNION so that rows of different types are never merged as duplicates.
        return $@"
                SELECT ElementType, Snapshot
                FROM
                  (SELECT 
                    *, 
                    row_number() OVER (PARTITION BY ElementType ORDER BY Version DESC, Revision DESC) AS RN
                  FROM 
                    (SELECT 
                      version.[Version],
                      snapshot.[Revision],
                      snapshot.[ElementType],
                      snapshot.[Snapshot]
                    FROM
                      [Drafts] draft
                      JOIN [{versionTable}] version ON version.[{masterIdColumn}] = draft.[MasterId]
                      JOIN [{snapshotTable}] snapshot ON version.[DraftId] = snapshot.[DraftId]
                    WHERE
                      draft.[Id] = @draftId
                      AND version.[Version] <= draft.[BaseVersion]
                    UNION SELECT
                      draft.[BaseVersion] + 1 AS Version,
                      snapshot.[Revision],
                      snapshot.[ElementType],
                      snapshot.[Snapshot]
                    FROM
                      [Drafts] draft
                      JOIN [{snapshotTable}] snapshot ON draft.[Id] = snapshot.[DraftId]
                    WHERE
                      snapshot.[DraftId] = @draftId
                      AND {revisionCondition}
                  )
                )
                WHERE RN = 1";
    }

    public static string MakeSearchPropertySettingSnapshotQueryString(TargetPropertySetting target, bool specifyRevision, bool specifyType)
    {
        var versionTable = target == TargetPropertySetting.Extraction ? "ExtractionSettingVersions" : "ValidationSettingVersions";
        var masterIdColumn = target == TargetPropertySetting.Extraction ? "ExtractionSettingMasterId" : "ValidationSettingMasterId";
        var snapshotTable = target switch
        {
            TargetPropertySetting.Mapping => "MappingSettingSnapshots",
            TargetPropertySetting.Grouping => "GroupingSettingSnapshots",
            TargetPropertySetting.Comparing => "ComparingSettingSnapshots",
            TargetPropertySetting.Extraction => "PropertyExtractionSettingSnapshots",
            _ => throw new InvalidOperationException(),
        };
        var revisionCondition = GetRevisionCondition(specifyRevision);
        // Left empty when no type is given, so the text falls away from both WHERE clauses.
        var typeCondition = specifyType ? "AND snapshot.[ElementType] = @typeKey" : "";
        // Without a type filter, two element types can have a property with the same name, so the
        // partition needs both columns to keep them apart. With one type fixed by @typeKey,
        // partitioning by Property alone gives the same groups.
        var partitionColumns = specifyType ? "Property" : "ElementType, Property";

        // The type filter is placed in both UNION branches, so saved and draft rows are filtered
        // together; the outer result still returns ElementType for each row.
        return $@"
                SELECT ElementType, Property, Snapshot
                FROM
                  (SELECT 
                    *, 
                    row_number() OVER (PARTITION BY {partitionColumns} ORDER BY Version DESC, Revision DESC) AS RN
                  FROM 
                    (SELECT 
                      version.[Version],
                      snapshot.[Revision],
                      snapshot.[ElementType],
                      snapshot.[Property],
                      snapshot.[Snapshot]
                    FROM
                      [Drafts] draft
                      JOIN [{versionTable}] version ON version.[{masterIdColumn}] = draft.[MasterId]
                      JOIN [{snapshotTable}] snapshot ON version.[DraftId] = snapshot.[DraftId]
                    WHERE
                      draft.[Id] = @draftId
                      AND version.[Version] <= draft.[BaseVersion]
                      {typeCondition}
                    UNION SELECT
                      draft.[BaseVersion] + 1 AS Version,
                      snapshot.[Revision],
                      snapshot.[ElementType],
                      snapshot.[Property],
                      snapshot.[Snapshot]
                    FROM
                      [Drafts] draft
                      JOIN [{snapshotTable}] snapshot ON draft.[Id] = snapshot.[DraftId]
                    WHERE
                      snapshot.[DraftId] = @draftId
                      AND {revisionCondition}
                      {typeCondition}
                  )
                )
                WHERE RN = 1";
    }

    /// <summary>
    /// Keeps one newest snapshot per unique key but returns only the snapshot column, not the key.
    /// </summary>
    public static string MakeSearchUniqueKeySnapshotQueryString(TargetUniqueKeySetting target, bool specifyRevision)
    {
        // As in the single unique-key query, the validation history is used whatever the target.
        var versionTable = "ValidationSettingVersions";
        var masterIdColumn = "ValidationSettingMasterId";
        // Throws for any value other than CategoryComparisonFilter.
        var snapshotTable = target switch
        {
            TargetUniqueKeySetting.CategoryComparisonFilter => "CategoryComparisonFilterSnapshots",
            _ => throw new InvalidOperationException(),
        };
        var revisionCondition = GetRevisionCondition(specifyRevision);

        // No @uniqueKey parameter is used here, so every unique key in range yields one row.
        // UniqueKey is still selected in both UNION branches so that the partition can group by it
        // and rows of different keys are not merged as duplicates.
        return $@"
                SELECT [Snapshot]
                FROM
                  (SELECT 
                    *, 
                    row_number() OVER (PARTITION BY UniqueKey ORDER BY Version DESC, Revision DESC) AS RN
                  FROM 
                    (SELECT 
                      version.[Version],
                      snapshot.[Revision],
                      snapshot.[UniqueKey],
                      snapshot.[Snapshot]
                    FROM
                      [Drafts] draft
                      JOIN [{versionTable}] version ON version.[{masterIdColumn}] = draft.[MasterId]
                      JOIN [{snapshotTable}] snapshot ON version.[DraftId] = snapshot.[DraftId]
                    WHERE
                      draft.[Id] = @draftId
                      AND version.[Version] <= draft.[BaseVersion]
                    UNION SELECT
                      draft.[BaseVersion] + 1 AS Version,
                      snapshot.[Revision],
                      snapshot.[UniqueKey],
                      snapshot.[Snapshot]
                    FROM
                      [Drafts] draft
                      JOIN [{snapshotTable}] snapshot ON draft.[Id] = snapshot.[DraftId]
                    WHERE
                      snapshot.[DraftId] = @draftId
                      AND {revisionCondition}
                  )
                )
                WHERE RN = 1";
    }
    
}
