/*
 * Converts a validation configuration and its two model extraction settings to and from one CSV
 * table of CustomizeTableRecord rows, and also loads or clears the stored element types from the
 * same format. Export first writes every stored element type into a WritingNote, then notes the
 * chosen drafts for the first-model extraction, second-model extraction and validation settings,
 * lets each sub-handler write its part into the note, and serializes the note to bytes. Import
 * reads all rows, takes the version and the two ids from "Internal" rows, and builds three new
 * masters whose new drafts are held in a ReadingNote. It routes each row to the sub-handlers, then
 * adds the drafts, masters and a new configuration and saves them in one unit of work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Setting.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Encoding = System.Text.Encoding;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// Holds no state between calls other than its injected dependencies, so each Export or Import
/// builds its own note.
/// </summary>
public class CustomizeTableHandler
{
    /// <summary>
    /// Used only to clear the change tracker at the end of Import.
    /// </summary>
    private readonly SettingContext _context;
    private readonly IDraftRepository _draftRepository;
    private readonly IElementTypeRepository _elementTypeRepository;
    private readonly IValidationConfigurationRepository _configurationRepository;
    private readonly IValidationSettingMasterRepository _validationSettingMasterRepository;
    private readonly IExtractionSettingMasterRepository _extractionSettingMasterRepository;
    private readonly ElementTypeHandler _elementTypeHandler;
    /// <summary>
    /// Fed the first row of each element type on import, and writes its section of the note on
    /// export.
    /// </summary>
    private readonly ElementTypeSettingHandler _validationTypeSettingHandler;
    private readonly GroupingSettingHandler _groupingSettingHandler;
    private readonly MappingSettingHandler _mappingSettingHandler;
    private readonly ComparingSettingHandler _comparingSettingHandler;
    private readonly ElementTypeExtractionSettingHandler _elementTypeExtractionSettingHandler;
    private readonly PropertyExtractionSettingHandler _propertyExtractionSettingHandler;
    private readonly CategoryComparisonFilterHandler _categoryComparisonFilterHandler;
    private readonly ILogger<CustomizeTableHandler> _logger;

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException naming that
    /// parameter.
    /// </summary>
    public CustomizeTableHandler(
        SettingContext context,
        IDraftRepository draftRepository,
        IElementTypeRepository elementTypeRepository,
        IValidationConfigurationRepository configurationRepository,
        IValidationSettingMasterRepository validationSettingMasterRepository,
        IExtractionSettingMasterRepository extractionSettingMasterRepository,
        ElementTypeHandler elementTypeHandler,
        ElementTypeSettingHandler validationTypeSettingHandler,
        GroupingSettingHandler groupingSettingHandler,
        MappingSettingHandler mappingSettingHandler,
        ComparingSettingHandler comparingSettingHandler,
        ElementTypeExtractionSettingHandler elementTypeExtractionSettingHandler,
        PropertyExtractionSettingHandler propertyExtractionSettingHandler,
        CategoryComparisonFilterHandler categoryComparisonFilterHandler,
        ILogger<CustomizeTableHandler> logger)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
        _elementTypeRepository = elementTypeRepository ?? throw new ArgumentNullException(nameof(elementTypeRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _validationSettingMasterRepository = validationSettingMasterRepository ?? throw new ArgumentNullException(nameof(validationSettingMasterRepository));
        _extractionSettingMasterRepository = extractionSettingMasterRepository ?? throw new ArgumentNullException(nameof(extractionSettingMasterRepository));
        _elementTypeHandler = elementTypeHandler ?? throw new ArgumentNullException(nameof(elementTypeHandler));
        _validationTypeSettingHandler = validationTypeSettingHandler ?? throw new ArgumentNullException(nameof(validationTypeSettingHandler));
        _groupingSettingHandler = groupingSettingHandler ?? throw new ArgumentNullException(nameof(groupingSettingHandler));
        _mappingSettingHandler = mappingSettingHandler ?? throw new ArgumentNullException(nameof(mappingSettingHandler));
        _comparingSettingHandler = comparingSettingHandler ?? throw new ArgumentNullException(nameof(comparingSettingHandler));
        _elementTypeExtractionSettingHandler = elementTypeExtractionSettingHandler ?? throw new ArgumentNullException(nameof(elementTypeExtractionSettingHandler));
        _propertyExtractionSettingHandler = propertyExtractionSettingHandler ?? throw new ArgumentNullException(nameof(propertyExtractionSettingHandler));
        _categoryComparisonFilterHandler = categoryComparisonFilterHandler ?? throw new ArgumentNullException(nameof(categoryComparisonFilterHandler));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }


    /// <summary>
    /// Exports by version numbers: the version of each tuple picks the stored version (capped at the
    /// current one) and the revision is passed to the note unchanged.
    /// </summary>
    public async Task<byte[]> Export(
        ValidationConfiguration configuration,
        (int? version, int? revision)? validationSettingTarget = null,
        (int? version, int? revision)? extractionSettingTarget1 = null,
        (int? version, int? revision)? extractionSettingTarget2 = null)
    {
        // Collects all rows before anything is written, so the CSV order comes from the note's
        // indexes rather than from the order of these calls.
        var note = new WritingNote();

        // All stored element types are written, whether or not the chosen settings use them, so
        // WriteCsv has a row for each type to hang property rows under.
        foreach (var elementType in await _elementTypeRepository.GetAll())
        {
            _elementTypeHandler.Write(note, elementType);
        }

        // A null target, or a null version inside it, exports the master's current version.
        await NoteExtractionSetting(note, configuration, extractionSettingTarget1, ModelSide.First);
        await NoteExtractionSetting(note, configuration, extractionSettingTarget2, ModelSide.Second);
        await NoteValidationSetting(note, configuration, validationSettingTarget);

        return await ExportImpl(note);
    }

    public async Task<byte[]> Export(
        ValidationConfiguration configuration,
        (Draft draft, int? revision) validationSettingTarget,
        (Draft draft, int? revision) extractionSettingTarget1,
        (Draft draft, int? revision) extractionSettingTarget2)
    {
        // This overload takes the drafts directly, so no version lookup or cap happens; each
        // revision is passed to the note unchanged.
        var note = new WritingNote();

        foreach (var elementType in await _elementTypeRepository.GetAll())
        {
            _elementTypeHandler.Write(note, elementType);
        }

        await NoteExtractionSetting(note, configuration, extractionSettingTarget1, ModelSide.First);
        await NoteExtractionSetting(note, configuration, extractionSettingTarget2, ModelSide.Second);
        await NoteValidationSetting(note, configuration, validationSettingTarget);

        return await ExportImpl(note);
    }

    private async Task<byte[]> ExportImpl(WritingNote note)
    {
        // Runs only after both export paths have noted the masters and drafts, so every handler
        // reads from a fully populated note.
        await _elementTypeExtractionSettingHandler.Write(note, ModelSide.First);
        await _elementTypeExtractionSettingHandler.Write(note, ModelSide.Second);
        await _propertyExtractionSettingHandler.Write(note, ModelSide.First);
        await _propertyExtractionSettingHandler.Write(note, ModelSide.Second);
        await _validationTypeSettingHandler.Write(note);
        await _groupingSettingHandler.Write(note);
        await _mappingSettingHandler.Write(note);
        await _comparingSettingHandler.Write(note);
        await _categoryComparisonFilterHandler.Write(note);

        // Serialization happens last, once every handler has added its records to the note.
        return WriteCsv(note);
    }

    private async Task NoteValidationSetting(
        WritingNote note, ValidationConfiguration configuration, (int? version, int? revision)? target)
    {
        // Loads the master named by the configuration; its Versions list maps version numbers to
        // draft ids.
        var master = await _validationSettingMasterRepository
            .GetAsync(configuration.ValidationSettingId);
        // The exported version is capped at the master's current version; with no target (or a
        // null version) int.MaxValue makes the cap the current version. Example: current
        // version 5 and target 3 picks version 3, target 9 picks version 5. First throws if no
        // stored version equals the capped number.
        var targetVersion = Math.Min(master.Version, target?.version ?? int.MaxValue);
        // The draft is loaded through the DraftId of the matching version entry, not by the
        // version number itself.
        var draft = await _draftRepository
            .GetAsync(master.Versions.First(x => x.Version == targetVersion).DraftId);
        // A null revision is passed through as null.
        note.Note(master, draft, target?.revision);
    }

    /// <summary>
    /// The master is still loaded so the note pairs the supplied draft with its master.
    /// </summary>
    private async Task NoteValidationSetting(WritingNote note, ValidationConfiguration configuration,
        (Draft draft, int? revision) target)
    {
        var master = await _validationSettingMasterRepository
            .GetAsync(configuration.ValidationSettingId);
        note.Note(master, target.draft, target.revision);
    }

    private async Task NoteExtractionSetting(
        WritingNote note, ValidationConfiguration configuration,
        (int? version, int? revision)? target, ModelSide side)
    {

        // ModelSide.First selects the first-model setting id; any other side selects the second.
        var settingId = side == ModelSide.First
            ? configuration.FirstModelExtractionSettingId
            : configuration.SecondModelExtractionSettingId;
        var master = await _extractionSettingMasterRepository.GetAsync(settingId);
        // Same cap as for the validation setting: for example, a current version of 2 with a null
        // target gives 2, and a target of 1 gives 1.
        var targetVersion = Math.Min(master.Version, target?.version ?? int.MaxValue);
        // First throws InvalidOperationException if no stored version equals the capped number.
        var draft = await _draftRepository
            .GetAsync(master.Versions.First(x => x.Version == targetVersion).DraftId);
        note.Note(side, master, draft, target?.revision);
    }

    private async Task NoteExtractionSetting(WritingNote note, ValidationConfiguration configuration,
        (Draft draft, int? revision) target, ModelSide side)
    {
        var settingId = side == ModelSide.First
            ? configuration.FirstModelExtractionSettingId
            : configuration.SecondModelExtractionSettingId;
        var master = await _extractionSettingMasterRepository.GetAsync(settingId);
        note.Note(side, master, target.draft, target.revision);
    }

    private byte[] WriteCsv(WritingNote note)
    {
        // The using declarations dispose in reverse order, so the writer stack is flushed and
        // closed before the stream, but only after the return value has been built.
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        // Fields are formatted with the invariant culture, so numbers and dates do not depend on
        // the server locale.
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true
        });
        // The header comes from the members of CustomizeTableRecord; NextRecord is needed to end
        // the header line before the first data row.
        csv.WriteHeader<CustomizeTableRecord>();
        csv.NextRecord();

        // Element-type rows are ordered by the index each entry received in the note; each type
        // row is followed directly by its property rows.
        foreach (var record in note.ElementType.Values.OrderBy(x => x.Index).Select(x => x.Record))
        {
            csv.WriteRecord(record);
            csv.NextRecord();

            // WritingNote.Note keys each entry by its record's ElementType, so this finds the row's own
            // property entries.
            foreach (var property in note.ElementType[record.ElementType].Property.Values.OrderBy(x => x.Index)
                         .Select(x => x.Record))
            {
                csv.WriteRecord(property);
                csv.NextRecord();
            }
        }

        // Metadata rows follow every element type and its properties.
        foreach (var record in note.GetMetadata())
        {
            csv.WriteRecord(record);
            csv.NextRecord();
        }

        // StreamWriter buffers its output; without this Flush, ToArray could miss the last rows.
        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    public async Task<ValidationConfiguration> Import(Stream stream, string? name, string? comment)
    {
        // Reads the stream as UTF-8 unless a byte order mark says otherwise; disposing the reader
        // also disposes the caller's stream.
        using var reader = new StreamReader(stream);
        // With both callbacks set to null, missing header names and missing fields do not throw,
        // and the affected properties keep their default values.
        using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HeaderValidated = null,
            MissingFieldFound = null
        });
        // Materialized because the rows are scanned three times: for the ids, for the version, and
        // in the main loop.
        var records = csv.GetRecords<CustomizeTableRecord>().ToList();

        // The first id is used by the validation master and the first extraction master, the
        // second by the validation master and the second extraction master.
        var (cadId, boilerPartId) = GetCadId(records);
        var asfalisVersion = GetAsfalisVersion(records);
        var validationSettingMaster
            = new ValidationSettingMaster(asfalisVersion, cadId, boilerPartId, name, comment);
        var extractionSettingMaster1
            = new ExtractionSettingMaster(asfalisVersion, cadId, name, comment);
        var extractionSettingMaster2
            = new ExtractionSettingMaster(asfalisVersion, boilerPartId, name, comment);
        // The three new drafts are what the sub-handlers fill during the loop below.
        var note = new ReadingNote(validationSettingMaster.CreateNewDraft(), extractionSettingMaster1.CreateNewDraft(),
            extractionSettingMaster2.CreateNewDraft());

        foreach (var record in records)
        {
            // Blank and "Internal" rows are skipped; the Internal rows were already consumed for
            // the version and ids.
            if (string.IsNullOrWhiteSpace(record.ElementType) || record.ElementType.Equals(
                    "Internal", StringComparison.CurrentCultureIgnoreCase))
            {
                continue;
            }

            // A type already noted is reused; otherwise it is looked up by key in the repository.
            var elementType = note.ElementTypes.ContainsKey(record.ElementType)
                ? note.ElementTypes[record.ElementType]
                : await _elementTypeRepository.GetByKeyAsync(record.ElementType);
            if (elementType is null)
            {
                // Throws before any Add or save in this method, so a bad row stops the whole
                // import.
                throw new CustomizeTableImportException($"Unknown ElementType ({record.ElementType})");
            }

            // Checked before note.Note below, so a row whose element type is not yet noted is
            // treated as the element-type row, and later rows with that type are treated as
            // property rows.
            var isNewElementType = !note.ElementTypes.ContainsKey(record.ElementType);
            if (isNewElementType)
            {
                note.Note(elementType);
                _validationTypeSettingHandler.ReadAndSave(note, record);
                await _elementTypeExtractionSettingHandler.ReadAndSave(note, record, ModelSide.First);
                await _elementTypeExtractionSettingHandler.ReadAndSave(note, record, ModelSide.Second);
            }
            else
            {
                // A property row must name a property known to its element type; otherwise the
                // import stops with this exception.
                if (!note.ElementTypes[record.ElementType].HasProperty(record.Property))
                {
                    throw new CustomizeTableImportException($"Unknown Property: ({record.Property})");
                }

                await _groupingSettingHandler.ReadAndSave(note, record);
                await _mappingSettingHandler.ReadAndSave(note, record);
                await _comparingSettingHandler.ReadAndSave(note, record);

                await _propertyExtractionSettingHandler.ReadAndSave(note, record, ModelSide.First);
                await _propertyExtractionSettingHandler.ReadAndSave(note, record, ModelSide.Second);
            }
        }

        // Runs once after all rows are read, so it sees the complete note.
        _categoryComparisonFilterHandler.ReadAndSave(note);

        // バリデーション設定を保存
        note.DraftForValidationSetting.TryFix();
        // Each draft goes through TryFix and then TryAddNewVersion on its own master before both
        // are added to their repositories.
        validationSettingMaster.TryAddNewVersion(note.DraftForValidationSetting);
        _draftRepository.Add(note.DraftForValidationSetting);
        _validationSettingMasterRepository.Add(validationSettingMaster);

        // 抽出設定(比較元)を保存
        note.DraftForFirstModelExtractionSetting.TryFix();
        extractionSettingMaster1.TryAddNewVersion(note.DraftForFirstModelExtractionSetting);
        _draftRepository.Add(note.DraftForFirstModelExtractionSetting);
        _extractionSettingMasterRepository.Add(extractionSettingMaster1);

        // 抽出設定(比較先)を保存
        note.DraftForSecondModelExtractionSetting.TryFix();
        extractionSettingMaster2.TryAddNewVersion(note.DraftForSecondModelExtractionSetting);
        _draftRepository.Add(note.DraftForSecondModelExtractionSetting);
        _extractionSettingMasterRepository.Add(extractionSettingMaster2);

        // バリデーションコンフィグを作成
        var configuration = _configurationRepository.Add(
            new ValidationConfiguration(name, comment, validationSettingMaster, extractionSettingMaster1,
                extractionSettingMaster2));
        // This single save persists the masters, drafts and configuration together.
        await _configurationRepository.UnitOfWork.SaveEntitiesAsync();

        // Detaches every tracked entity, so later queries on this context load fresh instances
        // instead of returning the ones created here.
        _context.ChangeTracker.Clear();

        return configuration;
    }

    public async Task ImportUnregisteredElementTypes(Stream stream)
    {
        using var reader = new StreamReader(stream);
        using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HeaderValidated = null,
            MissingFieldFound = null
        });

        // ToDictionary throws ArgumentException if two stored element types share a key value.
        var typeDictionary = (await _elementTypeRepository.GetAll()).ToDictionary(x => x.Key.Value, x => x);
        // Shared across all rows so that Read can tell which types were already created during
        // this call.
        var createdNew = new HashSet<string>();

        var records = csv.GetRecords<CustomizeTableRecord>().ToList();
        // HeaderRecord is filled once the rows have been enumerated by ToList. The test is an
        // exact, case-sensitive match for "supported".
        var needToAddSupportedColumn = !csv.HeaderRecord.Contains("supported");
        foreach (var record in records)
        {
            if (needToAddSupportedColumn)
            {
                // Only for files without that column: for example, a Compare or Reference row
                // becomes supported, and any other execution type gets an empty value.
                if (record.ExecutionType == ExecutionType.Compare.Name || record.ExecutionType == ExecutionType.Reference.Name)
                {
                    record.Supported = CustomizeTableRecord.Yes;
                }
                else
                {
                    record.Supported = "";
                }
            }

            // Same skip rule as Import; Supported is set before this check, so skipped rows are
            // still touched.
            if (string.IsNullOrWhiteSpace(record.ElementType) || record.ElementType.Equals(
                    "Internal", StringComparison.CurrentCultureIgnoreCase))
            {
                continue;
            }

            await _elementTypeHandler.Read(typeDictionary, createdNew, record);
        }

        // A single save covers every element type that Read added or changed.
        await _elementTypeRepository.UnitOfWork.SaveEntitiesAsync();
    }

    public async Task ClearElementTypes()
    {
        // Removal only takes effect through the save that follows.
        _elementTypeRepository.Clear();
        await _elementTypeRepository.UnitOfWork.SaveEntitiesAsync();
    }

    /// <summary>
    /// Returns the ResourceId of the first Internal row whose property is "version", compared
    /// case-insensitively; if there is no such row or its ResourceId is null, it returns an empty
    /// string.
    /// </summary>
    private string GetAsfalisVersion(IEnumerable<CustomizeTableRecord> records)
    {
        var record = records.FirstOrDefault(x =>
            string.Equals(x.ElementType, "Internal", StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(x.Property, "version", StringComparison.CurrentCultureIgnoreCase));
        return record?.ResourceId ?? string.Empty;
    }

    /// <summary>
    /// Takes the first Internal row whose property is "template_name" and splits its ResourceId
    /// into two digit runs.
    /// </summary>
    private static (string cadId, string boilerPartId) GetCadId(IEnumerable<CustomizeTableRecord> records)
    {
        var resourceId = records.FirstOrDefault(x =>
            string.Equals(x.ElementType, "Internal", StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(x.Property, "template_name", StringComparison.CurrentCultureIgnoreCase))?.ResourceId;
        if (resourceId != null)
        {
            // The whole value must be digits, an underscore, and digits: "12_34" gives ("12",
            // "34"), while "12-34" or "a_1" falls through to two empty strings.
            var match = new Regex(@"^(?<first>\d+)_(?<second>\d+)$").Match(resourceId);
            if (match.Success)
            {
                return (match.Groups["first"].Value, match.Groups["second"].Value);
            }
        }

        return (string.Empty, string.Empty);
    }

}

/// <summary>
/// Thrown by Import when a row names an unknown element type or a property its type does not have.
/// </summary>
public class CustomizeTableImportException : Exception
{
    public CustomizeTableImportException()
    {
    }

    public CustomizeTableImportException(string message)
        : base(message)
    {
    }

    public CustomizeTableImportException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
