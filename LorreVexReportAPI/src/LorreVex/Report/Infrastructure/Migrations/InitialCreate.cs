using LorreVex.Report.Infrastructure;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LorreVex.Report.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ReportContext))]
    [Migration("20240522125543_Initial-Create")]
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// The tables of ReportContext, then the summary tables that
        /// SqliteConfiguratorFileQueries.CreateQueryModel fills with INSERT ... SELECT: their
        /// columns must stay in the order of those statements.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
CREATE TABLE ""BrepAttrResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_BrepAttrResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""OwnerComponentPairId"" TEXT NOT NULL,
    ""BrepAttrType"" TEXT NULL,
    ""PropertyKey"" TEXT NULL,
    ""ValueType"" TEXT NULL,
    ""Result"" INTEGER NULL
);
CREATE TABLE ""ComponentPairs"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ComponentPairs"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""FirstComponentId"" TEXT NULL,
    ""SecondComponentId"" TEXT NULL,
    ""Result"" INTEGER NULL
);
CREATE TABLE ""ComponentResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ComponentResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""ComponentPairId"" TEXT NOT NULL
);
CREATE TABLE ""Components"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_Components"" PRIMARY KEY,
    ""ModelId"" TEXT NOT NULL,
    ""Type"" INTEGER NULL,
    ""Name"" TEXT NULL,
    ""EnfId"" TEXT NULL,
    ""CadId"" TEXT NULL,
    ""GeometryType"" TEXT NULL,
    ""BoundingBox"" TEXT NULL
);
CREATE TABLE ""ConfiguratorFiles"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ConfiguratorFiles"" PRIMARY KEY,
    ""FirstModelId"" TEXT NOT NULL,
    ""SecondModelId"" TEXT NOT NULL
);
CREATE TABLE ""ElementPairs"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ElementPairs"" PRIMARY KEY,
    ""OwnerComponentPairId"" TEXT NOT NULL,
    ""FirstElementId"" TEXT NULL,
    ""SecondElementId"" TEXT NULL,
    ""Result"" INTEGER NULL
);
CREATE TABLE ""ElementResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ElementResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""ElementPairId"" TEXT NOT NULL
);
CREATE TABLE ""Elements"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_Elements"" PRIMARY KEY,
    ""OwnerComponentId"" TEXT NOT NULL,
    ""Type"" TEXT NULL,
    ""Name"" TEXT NULL,
    ""EnfId"" TEXT NULL,
    ""CadId"" TEXT NULL,
    ""BoundingBox"" TEXT NULL,
    ""ReferencePlane"" TEXT NULL
);
CREATE TABLE ""ElementTypeSettings"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ElementTypeSettings"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""TypeKey"" TEXT NULL,
    ""IsEnabled"" INTEGER NOT NULL
);
CREATE TABLE ""ExecutionProperties"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ExecutionProperties"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""Key"" TEXT NULL,
    ""Value"" TEXT NULL
);
CREATE TABLE ""GeomDiffResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_GeomDiffResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""OwnerComponentPairId"" TEXT NOT NULL,
    ""GeomDiffType"" TEXT NULL,
    ""GeomDiffId"" INTEGER NOT NULL
);
CREATE TABLE ""GroupingResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_GroupingResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""ElementType"" TEXT NULL,
    ""PropertyKey"" TEXT NULL
);
CREATE TABLE ""InstancePairs"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_InstancePairs"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""FirstInstanceId"" TEXT NULL,
    ""SecondInstanceId"" TEXT NULL,
    ""Result"" INTEGER NULL
);
CREATE TABLE ""InstanceResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_InstanceResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""InstancePairId"" TEXT NOT NULL
);
CREATE TABLE ""Instances"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_Instances"" PRIMARY KEY,
    ""OriginalComponentId"" TEXT NOT NULL,
    ""OriginalInstanceId"" TEXT NULL,
    ""ParentInstanceId"" TEXT NULL,
    ""ChildInstanceIds"" TEXT NULL,
    ""AliasIndex"" INTEGER NOT NULL,
    ""EnfId"" TEXT NULL,
    ""GlobalBoundingBox"" TEXT NULL,
    ""GlobalInstanceMatrix"" TEXT NULL
);
CREATE TABLE ""IntegratedResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_IntegratedResults"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""ResultType"" INTEGER NULL,
    ""TypedResultId"" TEXT NOT NULL,
    ""ResultId"" TEXT NULL
);
CREATE TABLE ""Models"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_Models"" PRIMARY KEY,
    ""CadFile"" TEXT NULL,
    ""CadId"" INTEGER NOT NULL,
    ""CadSize"" INTEGER NULL,
    ""CadVersion"" TEXT NULL,
    ""ExecutedCadVersion"" TEXT NULL
);
CREATE TABLE ""PreviewMasters"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_PreviewMasters"" PRIMARY KEY,
    ""Name"" TEXT NULL,
    ""Comment"" TEXT NULL,
    ""FirstCadId"" INTEGER NOT NULL,
    ""SecondCadId"" INTEGER NOT NULL,
    ""InitialDataId"" TEXT NOT NULL
);
CREATE TABLE ""ValidationSettings"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ValidationSettings"" PRIMARY KEY,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""Key"" TEXT NULL,
    ""Name"" TEXT NULL,
    ""Value"" TEXT NULL,
    ""Order"" INTEGER NOT NULL
);
CREATE TABLE ""BrepAttrFirstProperties"" (
    ""BrepAttrResultId"" TEXT NOT NULL CONSTRAINT ""PK_BrepAttrFirstProperties"" PRIMARY KEY,
    ""Values"" TEXT NULL,
    ""BoundingBox"" TEXT NULL,
    ""RelatedEnfIds"" TEXT NULL,
    ""RelatedCadIds"" TEXT NULL,
    CONSTRAINT ""FK_BrepAttrFirstProperties_BrepAttrResults_BrepAttrResultId"" FOREIGN KEY (""BrepAttrResultId"") REFERENCES ""BrepAttrResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""BrepAttrSecondProperties"" (
    ""BrepAttrResultId"" TEXT NOT NULL CONSTRAINT ""PK_BrepAttrSecondProperties"" PRIMARY KEY,
    ""Values"" TEXT NULL,
    ""BoundingBox"" TEXT NULL,
    ""RelatedEnfIds"" TEXT NULL,
    ""RelatedCadIds"" TEXT NULL,
    CONSTRAINT ""FK_BrepAttrSecondProperties_BrepAttrResults_BrepAttrResultId"" FOREIGN KEY (""BrepAttrResultId"") REFERENCES ""BrepAttrResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""ElementPropertyResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ElementPropertyResults"" PRIMARY KEY,
    ""Key"" TEXT NULL,
    ""Result"" INTEGER NULL,
    ""UsingEnf"" INTEGER NOT NULL,
    ""ElementResultId"" TEXT NOT NULL,
    CONSTRAINT ""FK_ElementPropertyResults_ElementResults_ElementResultId"" FOREIGN KEY (""ElementResultId"") REFERENCES ""ElementResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""ElementProperties"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_ElementProperties"" PRIMARY KEY,
    ""Key"" TEXT NULL,
    ""ValueType"" TEXT NULL,
    ""Category"" TEXT NULL,
    ""Value"" TEXT NULL,
    ""DisplayValue"" TEXT NULL,
    ""ElementId"" TEXT NOT NULL,
    CONSTRAINT ""FK_ElementProperties_Elements_ElementId"" FOREIGN KEY (""ElementId"") REFERENCES ""Elements"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""GeomDiffCommonProperties"" (
    ""GeomDiffResultId"" TEXT NOT NULL CONSTRAINT ""PK_GeomDiffCommonProperties"" PRIMARY KEY,
    ""PolygonInfo"" TEXT NULL,
    CONSTRAINT ""FK_GeomDiffCommonProperties_GeomDiffResults_GeomDiffResultId"" FOREIGN KEY (""GeomDiffResultId"") REFERENCES ""GeomDiffResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""GeomDiffFirstProperties"" (
    ""GeomDiffResultId"" TEXT NOT NULL CONSTRAINT ""PK_GeomDiffFirstProperties"" PRIMARY KEY,
    ""Feature"" TEXT NULL,
    ""MinDist"" TEXT NULL,
    ""MaxDist"" TEXT NULL,
    ""MaxDistCod"" TEXT NULL,
    ""MaxDistCodForDisplay"" TEXT NULL,
    ""LocalMMBox"" TEXT NULL,
    ""RelatedEnfIds"" TEXT NULL,
    ""RelatedCadIds"" TEXT NULL,
    ""DistancesToRelatedEnfId"" TEXT NULL,
    ""FeatureNames"" TEXT NULL,
    ""RelevantVolumeEnfIds"" TEXT NULL,
    CONSTRAINT ""FK_GeomDiffFirstProperties_GeomDiffResults_GeomDiffResultId"" FOREIGN KEY (""GeomDiffResultId"") REFERENCES ""GeomDiffResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""GeomDiffSecondProperties"" (
    ""GeomDiffResultId"" TEXT NOT NULL CONSTRAINT ""PK_GeomDiffSecondProperties"" PRIMARY KEY,
    ""Feature"" TEXT NULL,
    ""MinDist"" TEXT NULL,
    ""MaxDist"" TEXT NULL,
    ""MaxDistCod"" TEXT NULL,
    ""MaxDistCodForDisplay"" TEXT NULL,
    ""LocalMMBox"" TEXT NULL,
    ""RelatedEnfIds"" TEXT NULL,
    ""RelatedCadIds"" TEXT NULL,
    ""DistancesToRelatedEnfId"" TEXT NULL,
    ""FeatureNames"" TEXT NULL,
    ""RelevantVolumeEnfIds"" TEXT NULL,
    CONSTRAINT ""FK_GeomDiffSecondProperties_GeomDiffResults_GeomDiffResultId"" FOREIGN KEY (""GeomDiffResultId"") REFERENCES ""GeomDiffResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""GroupingResultCandidatePairs"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_GroupingResultCandidatePairs"" PRIMARY KEY,
    ""FirstId"" TEXT NOT NULL,
    ""SecondId"" TEXT NOT NULL,
    ""GroupingResultId"" TEXT NOT NULL,
    CONSTRAINT ""FK_GroupingResultCandidatePairs_GroupingResults_GroupingResultId"" FOREIGN KEY (""GroupingResultId"") REFERENCES ""GroupingResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""InstancePropertyResults"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_InstancePropertyResults"" PRIMARY KEY,
    ""Key"" TEXT NULL,
    ""Result"" INTEGER NULL,
    ""InstanceResultId"" TEXT NOT NULL,
    CONSTRAINT ""FK_InstancePropertyResults_InstanceResults_InstanceResultId"" FOREIGN KEY (""InstanceResultId"") REFERENCES ""InstanceResults"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""InstanceProperties"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_InstanceProperties"" PRIMARY KEY,
    ""Key"" TEXT NULL,
    ""ValueType"" TEXT NULL,
    ""Value"" TEXT NULL,
    ""DisplayValue"" TEXT NULL,
    ""InstanceId"" TEXT NOT NULL,
    CONSTRAINT ""FK_InstanceProperties_Instances_InstanceId"" FOREIGN KEY (""InstanceId"") REFERENCES ""Instances"" (""Id"") ON DELETE CASCADE
);
CREATE TABLE ""Previews"" (
    ""Id"" INTEGER NOT NULL CONSTRAINT ""PK_Previews"" PRIMARY KEY AUTOINCREMENT,
    ""SettingConfigurationId"" TEXT NOT NULL,
    ""ValidationDraftId"" TEXT NOT NULL,
    ""ValidationRevision"" INTEGER NOT NULL,
    ""ExtractionForFirstModelDraftId"" TEXT NOT NULL,
    ""ExtractionForFirstModelRevision"" INTEGER NOT NULL,
    ""ExtractionForSecondModelDraftId"" TEXT NOT NULL,
    ""ExtractionForSecondModelRevision"" INTEGER NOT NULL,
    ""CustomizeUtilityDraftId"" TEXT NOT NULL,
    ""CustomizeUtilityRevision"" INTEGER NOT NULL,
    ""ConfiguratorFileId"" TEXT NOT NULL,
    ""PreviewMasterId"" TEXT NOT NULL,
    CONSTRAINT ""FK_Previews_PreviewMasters_PreviewMasterId"" FOREIGN KEY (""PreviewMasterId"") REFERENCES ""PreviewMasters"" (""Id"") ON DELETE CASCADE
);
CREATE INDEX ""IX_ElementProperties_ElementId"" ON ""ElementProperties"" (""ElementId"");
CREATE INDEX ""IX_ElementPropertyResults_ElementResultId"" ON ""ElementPropertyResults"" (""ElementResultId"");
CREATE INDEX ""IX_GroupingResultCandidatePairs_GroupingResultId"" ON ""GroupingResultCandidatePairs"" (""GroupingResultId"");
CREATE INDEX ""IX_InstanceProperties_InstanceId"" ON ""InstanceProperties"" (""InstanceId"");
CREATE INDEX ""IX_InstancePropertyResults_InstanceResultId"" ON ""InstancePropertyResults"" (""InstanceResultId"");
CREATE INDEX ""IX_Previews_PreviewMasterId"" ON ""Previews"" (""PreviewMasterId"");");

            // These tables have no primary key, no NOT NULL and no foreign key, so SQLite accepts
            // any row. That includes duplicate rows and rows for a configurator file that no
            // longer exists. Filling the same configurator file twice leaves both sets of rows,
            // since nothing here replaces the earlier ones. Each table is indexed only on
            // ConfiguratorFileId. Reads and deletes filtered by that column use the index, while
            // filters on any other column scan the whole table. Rows are added by position, so a
            // column inserted out of step with its INSERT ... SELECT shifts every later value into
            // the wrong column without any error. Because SQLite columns declare only a type
            // affinity, a value of the wrong kind is usually stored rather than rejected, and a
            // mismatch shows up only when the summaries are read. Keep each table's column list
            // and the matching SELECT list changed together, column for column.
            migrationBuilder.Sql(@"
CREATE TABLE ""CategorySummaries"" (""ConfiguratorFileId"" TEXT, ""ElementType"" TEXT, ""Category"" TEXT, ""Same"" INTEGER, ""Diff"" INTEGER, ""CantCompare"" INTEGER);
CREATE INDEX ""IX_CategorySummaries_ConfiguratorFileId"" ON ""CategorySummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""ElementSummaries"" (""ConfiguratorFileId"" TEXT, ""ElementResultId"" TEXT, ""ComponentPairId"" TEXT, ""FirstComponentId"" TEXT, ""SecondComponentId"" TEXT, ""FirstElementId"" TEXT, ""SecondElementId"" TEXT, ""ElementType"" TEXT, ""Result"" INTEGER);
CREATE INDEX ""IX_ElementSummaries_ConfiguratorFileId"" ON ""ElementSummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""TypeSummaries"" (""ConfiguratorFileId"" TEXT, ""ComponentPairId"" TEXT, ""FirstComponentId"" TEXT, ""SecondComponentId"" TEXT, ""ElementType"" TEXT, ""Same"" INTEGER, ""Diff"" INTEGER, ""SourceOnly"" INTEGER, ""TargetOnly"" INTEGER);
CREATE INDEX ""IX_TypeSummaries_ConfiguratorFileId"" ON ""TypeSummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""GeomDiffTypeSummaries"" (""ConfiguratorFileId"" TEXT, ""ComponentPairId"" TEXT, ""FirstComponentId"" TEXT, ""SecondComponentId"" TEXT, ""GeomDiffType"" TEXT, ""Diff"" INTEGER);
CREATE INDEX ""IX_GeomDiffTypeSummaries_ConfiguratorFileId"" ON ""GeomDiffTypeSummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""BrepAttrTypeSummaries"" (""ConfiguratorFileId"" TEXT, ""ComponentPairId"" TEXT, ""FirstComponentId"" TEXT, ""SecondComponentId"" TEXT, ""BrepAttrType"" TEXT, ""Same"" INTEGER, ""Diff"" INTEGER, ""SourceOnly"" INTEGER, ""TargetOnly"" INTEGER);
CREATE INDEX ""IX_BrepAttrTypeSummaries_ConfiguratorFileId"" ON ""BrepAttrTypeSummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""ComponentSummaries"" (""ConfiguratorFileId"" TEXT, ""ComponentResultId"" TEXT, ""FirstComponentId"" TEXT, ""SecondComponentId"" TEXT, ""Result"" INTEGER);
CREATE INDEX ""IX_ComponentSummaries_ConfiguratorFileId"" ON ""ComponentSummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""InstanceSummaries"" (""ConfiguratorFileId"" TEXT, ""InstanceResultId"" TEXT, ""FirstInstanceId"" TEXT, ""SecondInstanceId"" TEXT, ""Result"" INTEGER);
CREATE INDEX ""IX_InstanceSummaries_ConfiguratorFileId"" ON ""InstanceSummaries"" (""ConfiguratorFileId"");
CREATE TABLE ""ElementPropertyKeys"" (""ConfiguratorFileId"" TEXT, ""FirstElementId"" TEXT, ""SecondElementId"" TEXT, ""PropertyKey"" TEXT);
CREATE INDEX ""IX_ElementPropertyKeys_ConfiguratorFileId"" ON ""ElementPropertyKeys"" (""ConfiguratorFileId"");
CREATE TABLE ""InstancePropertyKeys"" (""ConfiguratorFileId"" TEXT, ""FirstInstanceId"" TEXT, ""SecondInstanceId"" TEXT, ""PropertyKey"" TEXT);
CREATE INDEX ""IX_InstancePropertyKeys_ConfiguratorFileId"" ON ""InstancePropertyKeys"" (""ConfiguratorFileId"");");
        }
    }
}
