/*
 * Converts a comparison of two CAD models between the database and a pair of exchange documents:
 * the preview data and a separate grouping-result document. Import checks the file version,
 * rebuilds both models through one ImportCache that maps enfids and alias indexes to the new
 * entities for each model side, and then creates pairs, per-pair results, settings, geometric and
 * B-rep results. It finishes with one IntegratedResult row per result, carrying the ResultId the
 * file gave. Export walks the stored rows of one ConfiguratorFile and writes the same shapes back,
 * so its output can be imported again. Steps run in a fixed order because later ones look up
 * entities that earlier ones cached. Both entry points log a failure and return nulls instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProjectFileMetadata = LorreVex.Report.API.DTO.ProjectFileMetadata;
using LorreVex.Report.Domain.ComparableModel.ModelAggregate;
using LorreVex.Report.Domain.ComparableModel.InstanceAggregate;
using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.ElementTypeSettingAggregate;
using LorreVex.Report.Domain.Information.ExecutionPropertyAggregate;
using LorreVex.Report.Domain.Information.ValidationSettingAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Report.Domain.Mapping.ElementPairAggregate;
using LorreVex.Report.Domain.Mapping.GroupingResultAggregate;
using LorreVex.Report.Domain.Mapping.InstancePairAggregate;
using LorreVex.Report.Domain.Compare.ComponentResultAggregate;
using LorreVex.Report.Domain.Compare.ElementResultAggregate;
using LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;
using LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;
using LorreVex.Report.Domain.Compare.InstanceResultAggregate;
using LorreVex.Report.Domain.Compare.IntegratedResultAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.API.Application
{
    /// <summary>
    /// Apart from its injected repositories, the handler keeps only _versionChecker between calls.
    /// Import and Export each build their own working collections, and nothing else is carried from
    /// one call to the next.
    /// </summary>
    public class PreviewDataHandler : IPreviewDataHandler
    {
        private readonly ILogger<PreviewDataHandler> _logger;
        private readonly IModelRepository _modelRepository;
        private readonly IInstanceRepository _instanceRepository;
        private readonly IComponentRepository _componentRepository;
        private readonly IElementRepository _elementRepository;
        private readonly IConfiguratorFileRepository _configuratorFileRepository;
        private readonly IComponentPairRepository _componentPairRepository;
        private readonly IElementPairRepository _elementPairRepository;
        private readonly IInstancePairRepository _instancePairRepository;
        private readonly IElementResultRepository _elementResultRepository;
        private readonly IInstanceResultRepository _instanceResultRepository;
        private readonly IBrepAttrResultRepository _brepAttrResultRepository;
        private readonly IGeomDiffResultRepository _geomDiffResultRepository;
        private readonly IComponentResultRepository _componentResultRepository;
        private readonly IIntegratedResultRepository _integratedResultRepository;
        private readonly IGroupingResultRepository _groupingResultRepository;
        private readonly IElementTypeSettingRepository _elementTypeSettingRepository;
        private readonly IExecutionPropertyRepository _executionPropertyRepository;
        private readonly IValidationSettingRepository _validationSettingRepository;
        /// <summary>
        /// Replaced at the start of each Import and passed to that call's ImportCache. Because it
        /// is an instance field, it holds the version of the latest import, and Export never reads
        /// it.
        /// </summary>
        private VersionChecker _versionChecker;

        public PreviewDataHandler(
            ILogger<PreviewDataHandler> logger,
            IModelRepository modelRepository,
            IInstanceRepository instanceRepository,
            IComponentRepository componentRepository,
            IElementRepository elementRepository,
            IConfiguratorFileRepository configuratorFileRepository,
            IComponentPairRepository componentPairRepository,
            IElementPairRepository elementPairRepository,
            IInstancePairRepository instancePairRepository,
            IElementResultRepository elementResultRepository,
            IInstanceResultRepository instanceResultRepository,
            IBrepAttrResultRepository brepAttrResultRepository,
            IGeomDiffResultRepository geomDiffResultRepository,
            IComponentResultRepository componentResultRepository,
            IIntegratedResultRepository integratedResultRepository,
            IGroupingResultRepository groupingResultRepository,
            IElementTypeSettingRepository elementTypeSettingRepository,
            IExecutionPropertyRepository executionPropertyRepository,
            IValidationSettingRepository validationSettingRepository)
        {
            // Every dependency is required. A null argument throws ArgumentNullException naming
            // that parameter before any field is used.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _modelRepository = modelRepository ?? throw new ArgumentNullException(nameof(modelRepository));
            _instanceRepository = instanceRepository ?? throw new ArgumentNullException(nameof(instanceRepository));
            _componentRepository = componentRepository ?? throw new ArgumentNullException(nameof(componentRepository));
            _elementRepository = elementRepository ?? throw new ArgumentNullException(nameof(elementRepository));
            _configuratorFileRepository = configuratorFileRepository ?? throw new ArgumentNullException(nameof(configuratorFileRepository));
            _componentPairRepository = componentPairRepository ?? throw new ArgumentNullException(nameof(componentPairRepository));
            _elementPairRepository = elementPairRepository ?? throw new ArgumentNullException(nameof(elementPairRepository));
            _instancePairRepository = instancePairRepository ?? throw new ArgumentNullException(nameof(instancePairRepository));
            _elementResultRepository = elementResultRepository ?? throw new ArgumentNullException(nameof(elementResultRepository));
            _instanceResultRepository = instanceResultRepository ?? throw new ArgumentNullException(nameof(instanceResultRepository));
            _brepAttrResultRepository = brepAttrResultRepository ?? throw new ArgumentNullException(nameof(brepAttrResultRepository));
            _geomDiffResultRepository = geomDiffResultRepository ?? throw new ArgumentNullException(nameof(geomDiffResultRepository));
            _componentResultRepository = componentResultRepository ?? throw new ArgumentNullException(nameof(componentResultRepository));
            _integratedResultRepository = integratedResultRepository ?? throw new ArgumentNullException(nameof(integratedResultRepository));
            _groupingResultRepository = groupingResultRepository ?? throw new ArgumentNullException(nameof(groupingResultRepository));
            _elementTypeSettingRepository = elementTypeSettingRepository ?? throw new ArgumentNullException(nameof(elementTypeSettingRepository));
            _executionPropertyRepository = executionPropertyRepository ?? throw new ArgumentNullException(nameof(executionPropertyRepository));
            _validationSettingRepository = validationSettingRepository ?? throw new ArgumentNullException(nameof(validationSettingRepository));
        }
        
        /// <summary>
        /// Returns the new ConfiguratorFile, or null when any step throws. When
        /// regardUsingEnfAsCantCompare is true, element property results flagged UsingEnf are
        /// stored as CantCompare instead of their written result. The previewData argument is
        /// changed in place: empty lists replace null ones, and for 1.7.0 or later its
        /// GroupingResults list is overwritten.
        /// </summary>
        public ConfiguratorFile Import(PreviewData.PreviewData previewData, GroupingResultData.GroupingResultData groupingResultData, bool regardUsingEnfAsCantCompare)
        {
            try
            {
                // 1. Preview Data 에서 첫번째 Model과 두번째 Model, ConfiguratorFile을 생성하여 저장한다.
                string version = previewData.version ?? "1.0.0";
                // A file with no version counts as 1.0.0. Such a file takes the pre-1.6 path that
                // adds one-sided pairs, and it skips the 1.7 grouping conversion. An incompatible
                // version throws, and the catch below turns that into a null result.
                if (!ProjectFileMetadata.IsValidFileVersion(version))
                {
                    throw new Exception($"Incompatible version {version}");
                }
                
                // The cache is shared by every step below. Each ImportModel call fills its own
                // side, and the pair, grouping and result builders read those entities back by
                // enfid or alias index.
                _versionChecker = new VersionChecker(version);
                var cache = new ImportCache(_versionChecker);
                
                // Both models must be imported before any pair or grouping result, because those
                // resolve their sides from the cache that ImportModel fills.
                Model firstModel = ImportModel(previewData.FirstModel, cache, ImportCache.ModelSide.First);
                Model secondModel = ImportModel(previewData.SecondModel, cache, ImportCache.ModelSide.Second);

                // The configurator file is added first among the comparison rows, because every
                // setting, pair and result below takes it as its owner.
                var configuratorFile = _configuratorFileRepository.Add(new ConfiguratorFile(firstModel, secondModel));


                // 2. Preview Data 에서 첫번째 Model과 두번째 Model을 이용하여
                //    고객설정파일 페어인 ComponentPair, ElementPair, InstancePair를 생성하여 저장한다.
                //    그리고 그 고객설정파일 페어에 대한 결과인 ElementResult, InstanceResult를 생성하여 저장한다.
                var componentPairToResultId = new Dictionary<Guid, Guid>();
                // These maps, with the component one above, go from the id of a newly built pair
                // or result to the ResultId written in the file. An entry exists only where the
                // file had a ResultId. They are read when the integrated results are built at the
                // end.
                var elementPairToResultId = new Dictionary<Guid, Guid>();
                var instancePairToResultId = new Dictionary<Guid, Guid>();
                var geomDiffResultToResultId = new Dictionary<Guid, Guid>();
                var brepResultToResultId = new Dictionary<Guid, Guid>();
                // Enfids named on each side of the file's component pairs. The pre-1.6 step uses
                // them to tell paired components from unpaired ones. A one-sided pair adds null to
                // the set for its empty side.
                var componentPairFirstEnfids = new HashSet<string>();
                var componentPairSecondEnfids = new HashSet<string>();
                
                // From 1.7.0 on, grouping results travel in the separate document as alias
                // indexes. They are decoded into previewData.GroupingResults here, replacing
                // whatever list the preview held. Older files keep their inline list as is.
                if (_versionChecker.IsGreaterThanOrEqualTo("1.7.0"))
                {
                    // grouping result -> preview data로 변환
                    PutGroupingResultDataIntoPreviewData(previewData, groupingResultData);
                }

                if (previewData.GroupingResults != null)
                {
                    // The Select is lazy, so candidate enfids are resolved through the cache only
                    // when BulkInsert enumerates it. This is one reason both models are imported
                    // first.
                    _groupingResultRepository.BulkInsert(previewData.GroupingResults.Select(x => CreateGroupingResult(x, configuratorFile, cache)));
                }

                if (previewData.ElementTypeSettings != null)
                {
                    _elementTypeSettingRepository.BulkInsert(previewData.ElementTypeSettings.Select(x => CreateElementTypeSetting(x, configuratorFile)));
                }

                if (previewData.ExecutionProperties != null)
                {
                    _executionPropertyRepository.BulkInsert(previewData.ExecutionProperties.Select(x => CreateExecutionProperty(x, configuratorFile)));
                }

                if (previewData.ValidationSettings != null)
                {
                    // The position in the file's list becomes the stored order number. For
                    // example, the third validation setting is stored with order 2.
                    _validationSettingRepository.BulkInsert(previewData.ValidationSettings.Select((x, index) => CreateValidationSetting(x, configuratorFile, index)));
                }

                // A missing list is replaced with an empty one, so the loop runs zero times. The
                // assignment also shows on the caller's previewData object.
                previewData.ComponentPairs ??= new List<PreviewData.ComponentPair>();
                var componentPairs = new List<LorreVex.Report.Domain.Mapping.ComponentPairAggregate.ComponentPair>();
                previewData.ComponentPairs.ForEach(x =>
                {
                    // Building the pair also caches it under its ResultId and both enfids. Element
                    // pairs, geometric results and B-rep results later find their owner that way,
                    // so component pairs must be created before any of them.
                    var componentPair = CreateComponentPair(x, configuratorFile, cache);
                    
                    componentPairs.Add(componentPair);
                    componentPairFirstEnfids.Add(x.FirstComponentEnfid);
                    componentPairSecondEnfids.Add(x.SecondComponentEnfid);
                    
                    // Records the file's ResultId for this new pair. A pair without one gets no
                    // entry, and its integrated row later has a null ResultId.
                    SetIntegratedResultId(componentPairToResultId, componentPair.Id, x.ResultId);
                });

                var elementPairFirstEnfids = new HashSet<string>();
                var elementPairSecondEnfids = new HashSet<string>();
                var elementPairs = new List<LorreVex.Report.Domain.Mapping.ElementPairAggregate.ElementPair>();
                var elementResults = new List<ElementResult>();
                previewData.ElementPairs ??= new List<PreviewData.ElementPair>();
                previewData.ElementPairs.ForEach(x =>
                {
                    (var elementPair, var elementResult) = CreateElementPairAndResult(x, configuratorFile, cache, regardUsingEnfAsCantCompare);

                    elementPairs.Add(elementPair);
                    elementResults.Add(elementResult);
                    // These sets gather every element enfid paired on a side, across all component
                    // pairs, not per owner.
                    elementPairFirstEnfids.Add(x.FirstElementEnfid);
                    elementPairSecondEnfids.Add(x.SecondElementEnfid);
                    
                    SetIntegratedResultId(elementPairToResultId, elementPair.Id, x.ResultId);
                });

                // 1.6 let overriding by user
                if (_versionChecker.IsLessThan("1.6.0"))
                {
                    // Files older than 1.6.0 list only matched pairs, so each entity not named on
                    // a side gets a one-sided pair here: SourceOnly for the first model and
                    // TargetOnly for the second. Elements of a component that has no pair are left
                    // to CollectUnpairedComponents, because their owner is absent from the set
                    // that CollectUnpairedElements checks.
                    CollectUnpairedElements(previewData.FirstModel, configuratorFile, componentPairFirstEnfids, elementPairFirstEnfids, elementPairs, elementResults, cache, Domain.Type.Result.SourceOnly);
                    CollectUnpairedElements(previewData.SecondModel, configuratorFile, componentPairSecondEnfids, elementPairSecondEnfids, elementPairs, elementResults, cache, Domain.Type.Result.TargetOnly);
                    CollectUnpairedComponents(previewData.FirstModel, configuratorFile, componentPairFirstEnfids, componentPairs, elementPairs, elementResults, cache, Domain.Type.Result.SourceOnly);
                    CollectUnpairedComponents(previewData.SecondModel, configuratorFile, componentPairSecondEnfids, componentPairs, elementPairs, elementResults, cache, Domain.Type.Result.TargetOnly);
                }

                // One ComponentResult is built per component pair, including the one-sided pairs
                // just added. Pairs are inserted before results, which refer to them.
                var componentResults = componentPairs.Select(x => new ComponentResult(configuratorFile, x)).ToList();
                _componentPairRepository.BulkInsert(componentPairs);
                _componentResultRepository.BulkInsert(componentResults);

                _elementPairRepository.BulkInsert(elementPairs);
                _elementResultRepository.BulkInsert(elementResults);

                // Alias indexes named on each side of the file's instance pairs, used by the
                // pre-1.6 step below.
                var instancePairFirstAliasIndexes = new HashSet<int>();
                var instancePairSecondAliasIndexes = new HashSet<int>();
                var instancePairs = new List<LorreVex.Report.Domain.Mapping.InstancePairAggregate.InstancePair>();
                var instanceResults = new List<InstanceResult>();
                // As with the other sections, a file with no instance pairs imports none.
                previewData.InstancePairs ??= new List<PreviewData.InstancePair>();
                previewData.InstancePairs.ForEach(x =>
                {
                    (var instancePair, var instanceResult) = CreateInstancePairAndResult(x, configuratorFile, cache);

                    instancePairs.Add(instancePair);
                    instanceResults.Add(instanceResult);
                    
                    // A null alias index means this pair has no instance on that side, so it marks
                    // nothing as paired there.
                    if (x.FirstInstanceAliasIndex != null)
                    {
                        instancePairFirstAliasIndexes.Add(x.FirstInstanceAliasIndex.Value);
                    }

                    if (x.SecondInstanceAliasIndex != null)
                    {
                        instancePairSecondAliasIndexes.Add(x.SecondInstanceAliasIndex.Value);
                    }
                    
                    SetIntegratedResultId(instancePairToResultId, instancePair.Id, x.ResultId);
                });

                // 1.6 let overriding by user
                if (_versionChecker.IsLessThan("1.6.0"))
                {
                    // Runs after the file's instance pairs are collected, so that the alias-index
                    // sets are complete when unpaired instances are judged.
                    CollectUnpairedInstances(previewData.FirstModel, configuratorFile, instancePairFirstAliasIndexes, instancePairs, instanceResults, cache, Domain.Type.Result.SourceOnly);
                    CollectUnpairedInstances(previewData.SecondModel, configuratorFile, instancePairSecondAliasIndexes, instancePairs, instanceResults, cache, Domain.Type.Result.TargetOnly);
                }

                _instancePairRepository.BulkInsert(instancePairs);
                _instanceResultRepository.BulkInsert(instanceResults);
                

                // The list stays empty when the file has no geometric results, so the
                // integrated-result step adds nothing for this type.
                var geomDiffResults = new List<GeomDiffResult>();                
                if (previewData.GeomDiffResults != null)
                {
                    previewData.GeomDiffResults.ForEach(x =>
                    {
                        var geomDiffResult = CreateGeomDiffResult(x, configuratorFile, cache);
                        geomDiffResults.Add(geomDiffResult);
                        
                        // A geometric result has no pair of its own, so the map is keyed by the
                        // result's own id. GetIntegratedResultId is later called with that same
                        // id.
                        SetIntegratedResultId(geomDiffResultToResultId, geomDiffResult.Id, x.ResultId);
                    });
                    _geomDiffResultRepository.BulkInsert(geomDiffResults);
                }


                // The list stays empty when the file has no B-rep results, in the same way as the
                // geometric results above.
                var brepAttrResults = new List<BrepAttrResult>();
                if (previewData.BrepAttrResults != null)
                {
                    previewData.BrepAttrResults.ForEach(x =>
                    {
                        var brepAttrResult = CreateBrepAttrResult(x, configuratorFile, cache);
                        brepAttrResults.Add(brepAttrResult);
                        
                        SetIntegratedResultId(brepResultToResultId, brepAttrResult.Id, x.ResultId);
                    });
                    _brepAttrResultRepository.BulkInsert(brepAttrResults);
                }


                // Built last, because each row needs the id of a result created above. Every
                // result of each of the five types gets one row, with the file's ResultId or null.
                // For example, two file component pairs, only one of them with a ResultId, plus
                // three pre-1.6 one-sided pairs give five Component rows, and only the first of
                // these carries a ResultId.
                var integratedResults = new List<IntegratedResult>();
                integratedResults.AddRange(componentResults.Select(x => new IntegratedResult(configuratorFile, ResultType.Component, x.Id, GetIntegratedResultId(componentPairToResultId, x.ComponentPairId))));
                integratedResults.AddRange(elementResults.Select(x => new IntegratedResult(configuratorFile, ResultType.Element, x.Id, GetIntegratedResultId(elementPairToResultId, x.ElementPairId))));
                integratedResults.AddRange(instanceResults.Select(x => new IntegratedResult(configuratorFile, ResultType.Instance, x.Id, GetIntegratedResultId(instancePairToResultId, x.InstancePairId))));
                integratedResults.AddRange(geomDiffResults.Select(x => new IntegratedResult(configuratorFile, ResultType.GeomDiff, x.Id, GetIntegratedResultId(geomDiffResultToResultId, x.Id))));
                integratedResults.AddRange(brepAttrResults.Select(x => new IntegratedResult(configuratorFile, ResultType.BrepAttr, x.Id, GetIntegratedResultId(brepResultToResultId, x.Id))));
                _integratedResultRepository.BulkInsert(integratedResults);
                
                return configuratorFile;
            }
            catch (Exception e)
            {
                // Any exception, including an incompatible version, ends the import here with a
                // logged message and stack trace and a null return. This block removes none of the
                // rows that were inserted before the failure.
                _logger.LogError("Failed to import preview data: {Message}\n{StackTrace}", e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Decodes the flat grouping document into preview grouping results. CandidatePairs holds
        /// alternating first and second indexes into PersistentIdAliases. For example, aliases [a,
        /// b, c, d] and CandidatePairs [0, 3, 1, 2] give the pairs (a, d) and (b, c). If either
        /// argument is null, nothing changes.
        /// </summary>
        public static void PutGroupingResultDataIntoPreviewData(PreviewData.PreviewData previewData, GroupingResultData.GroupingResultData groupingResultData)
        {
            if (previewData == null || groupingResultData == null)
            {
                return;
            }
            
            List<PreviewData.GroupingResult> groupingResults = new ();
            // groupingResultData.GroupingResults must not be null, or the loop throws. Inside
            // Import, that exception is caught and the import returns null.
            foreach (GroupingResultData.GroupingResult x in groupingResultData.GroupingResults)
            {
                List<PreviewData.CandidatePair> candidatePairs = new ();
                // Integer division drops a trailing unmatched index. For example, five entries
                // yield two pairs, and the fifth is ignored.
                for (int i = 0; i < x.CandidatePairs.Count / 2; ++i)
                {
                    candidatePairs.Add(new PreviewData.CandidatePair
                    {
                        FirstEnfid = groupingResultData.PersistentIdAliases[x.CandidatePairs[2 * i]],
                        SecondEnfid = groupingResultData.PersistentIdAliases[x.CandidatePairs[2 * i + 1]],
                    });
                }
                
                groupingResults.Add(new PreviewData.GroupingResult
                {
                    ElementType = x.ElementType,
                    PropertyKey = x.PropertyKey,
                    CandidatePairs = candidatePairs
                });
            }
            // The new list replaces any grouping results already in previewData, and is not merged
            // with them.
            previewData.GroupingResults = groupingResults;
        }
        
        /// <summary>
        /// The ResultId string is parsed with the Guid constructor, so text that is not a GUID
        /// throws and fails the whole import. Dictionary.Add throws if the same id is added twice.
        /// A null ResultId adds nothing.
        /// </summary>
        private static void SetIntegratedResultId(Dictionary<Guid, Guid> resultIdMap, Guid eachResultId, string resultId)
        {
            if (resultId != null)
            {
                resultIdMap.Add(eachResultId, new Guid(resultId));
            }
        }

        /// <summary>
        /// Returns the file's ResultId recorded for this id, or null if none was recorded. A null
        /// leaves the integrated row without an external ResultId.
        /// </summary>
        private static Guid? GetIntegratedResultId(Dictionary<Guid, Guid> resultIdMap, Guid eachResultId)
        {
            if (resultIdMap.TryGetValue(eachResultId, out var resultId))
            {
                return resultId;
            }

            return null;
        }

        /// <summary>
        /// Returns both documents, or (null, null) if any step throws. The preview data carries the
        /// models, pairs, results and settings, while grouping results go only into the second
        /// document.
        /// </summary>
        public async Task<(PreviewData.PreviewData PreviewData, GroupingResultData.GroupingResultData GroupingResultData)> Export(ConfiguratorFile configuratorFile)
        {
            try
            {
                PreviewData.PreviewData previewData = new PreviewData.PreviewData();
                GroupingResultData.GroupingResultData groupingResultData = new GroupingResultData.GroupingResultData();
                
                // Both documents are stamped with the current schema version, whatever version the
                // data was imported from.
                previewData.version = ProjectFileMetadata.GetSchemaVersion();
                groupingResultData.version = ProjectFileMetadata.GetSchemaVersion();
                
                // The two models are exported one after the other. Each ExportModel call runs many
                // awaited lookups of its own.
                previewData.FirstModel = await ExportModel(configuratorFile.FirstModelId);
                previewData.SecondModel = await ExportModel(configuratorFile.SecondModelId);
                // The pair lists are complete before Export goes on, and a failure while filling
                // them is caught by this try block.
                await ExportPairAndResult(configuratorFile, previewData);

                // Grouping results are written only to the alias-indexed document, matching the
                // 1.7 layout that Import decodes with PutGroupingResultDataIntoPreviewData.
                await ExportGroupingResults(configuratorFile, groupingResultData);
                ExportElementTypeSettings(configuratorFile, previewData);
                ExportExecutionProperties(configuratorFile, previewData);
                ExportValidationSettings(configuratorFile, previewData);

                return new ValueTuple<PreviewData.PreviewData, GroupingResultData.GroupingResultData>(previewData, groupingResultData);
            }
            catch(Exception e)
            {
                _logger.LogError("Failed to export preview data: {Message}\n{StackTrace}", e.Message, e.StackTrace);
                return new ValueTuple<PreviewData.PreviewData, GroupingResultData.GroupingResultData>(null, null);
            }
        }

        /// <summary>
        /// Writes a model as flat lists of components, elements and instances, walked component by
        /// component. Each list is created on first use, so a model with no components leaves all
        /// three null, and a component with no elements adds no element list.
        /// </summary>
        private async Task<PreviewData.ModelData> ExportModel(Guid modelId)
        {
            var modelData = new PreviewData.ModelData();

            Model model = await _modelRepository.GetAsync(modelId);
            modelData.Model = new PreviewData.ModelInfo
            {
                CadFile = model.CadFile,
                CadId = model.CadId,
                CadSize = model.CadSize,
                CadVersion = model.CadVersion,
                ExecutedCadVersion = model.ExecutedCadVersion,
            };
            
            var components = _componentRepository.GetAllInModel(modelId);
            foreach (Component component in components)
            {
                var componentData = new PreviewData.Component
                {
                    ComponentType = component.Type.ToString(),
                    Enfid = component.EnfId,
                    Cadid = component.CadId,
                    Name = component.Name,
                    BoundingBox = component.BoundingBox?.ToString(),
                    GeometryType = component.GeometryType,
                };
                
                modelData.Components ??= new List<PreviewData.Component>();
                modelData.Components.Add(componentData);

                // Each element records its owner by component enfid, which import's CreateElement
                // uses to find the owner in the cache.
                var elements = _elementRepository.GetAllInComponent(component.Id);
                foreach (Element element in elements)
                {
                    var elementData = new PreviewData.Element
                    {
                        Enfid = element.EnfId,
                        Cadid = element.CadId,
                        Name = element.Name,
                        OwnerComponent = component.EnfId,
                        Type = element.Type.ToString(),
                        BoundingBox = element.BoundingBox?.ToString(),
                        ReferencePlane = element.ReferencePlane?.ToString(),
                    };
                    
                    foreach (ElementProperty property in element.Properties)
                    {
                        var p = new PreviewData.Property()
                        {
                            Key = property.Key,
                            Value = property.Value,
                            ValueType = property.ValueType,
                            DisplayValue = property.DisplayValue,
                            Category = property.Category
                        };
                        
                        elementData.Properties ??= new List<PreviewData.Property>();
                        elementData.Properties.Add(p);
                    }
                    
                    modelData.Elements ??= new List<PreviewData.Element>();
                    modelData.Elements.Add(elementData);
                }
                
                // Instances are fetched per component, so each instance appears under the
                // component the repository files it with.
                var instances = _instanceRepository.GetAllInComponent(component.Id);
                foreach (Instance instance in instances)
                {
                    var instanceData = new PreviewData.Instance
                    {
                        AliasIndex = instance.AliasIndex,
                        Enfid = instance.EnfId,
                        OriginalComponentEnfid = await GetComponentEnfId(instance.OriginalComponentId),
                        GlobalBoundingBox = instance.GlobalBoundingBox?.ToString(),
                        GlobalInstanceMatrix = instance.GlobalInstanceMatrix?.ToString(),
                    };

                    // OriginalInstanceId refers to an element, so its enfid comes from the element
                    // repository. On import, CreateInstances resolves that enfid through
                    // cache.GetElement.
                    if (instance.OriginalInstanceId != null)
                    {
                        instanceData.OriginalInstanceEnfid = await GetElementEnfId(instance.OriginalInstanceId.Value);
                    }
                    
                    // Parents are written as alias indexes rather than ids, and import's
                    // CreateInstances relies on them to build parents first. If several instances
                    // have no parent, the last one visited sets TopInstanceAliasIndex.
                    if (instance.ParentInstanceId != null)
                    {
                        instanceData.ParentInstanceAliasIndex = await GetInstanceAliasIndex(instance.ParentInstanceId.Value);
                    }
                    else
                    {
                        // CoreAssembly: [Instance.ParentInstanceId = null] 이라면 Top이다
                        modelData.Model.TopInstanceAliasIndex = instance.AliasIndex;
                    }

                    instanceData.ChildInstanceAliasIndexes = new List<int>();
                    // Task.WhenAll returns its results in the order of ChildInstanceIds, so the
                    // child order is kept in the exported list.
                    instanceData.ChildInstanceAliasIndexes.AddRange(await Task.WhenAll(instance.ChildInstanceIds.Select(async x => await GetInstanceAliasIndex(x))));
                    
                    // Instance properties are written without a Category, unlike element
                    // properties. The import side likewise builds InstanceProperty without one.
                    foreach (InstanceProperty property in instance.Properties)
                    {
                        var p = new PreviewData.Property()
                        {
                            Key = property.Key,
                            Value = property.Value,
                            ValueType = property.ValueType,
                            DisplayValue = property.DisplayValue,
                        };
                        
                        instanceData.Properties ??= new List<PreviewData.Property>();
                        instanceData.Properties.Add(p);
                    }
                    
                    modelData.Instances ??= new List<PreviewData.Instance>();
                    modelData.Instances.Add(instanceData);
                }
            }

            return modelData;
        }
        
        /// <summary>
        /// Walks the component pairs and nests under each one its element pairs, geometric
        /// differences and B-rep results. Each is tagged with the owner's ResultId and first-side
        /// enfid, which is how the import's GetComponentPair finds the owner again. Each result is
        /// expected to have an integrated row; if the lookup returns null, the ResultId access
        /// throws. A row stored without a ResultId gives its own id instead, so the export can be
        /// imported again.
        /// </summary>
        private async Task ExportPairAndResult(ConfiguratorFile configuratorFile, PreviewData.PreviewData data)
        {
            data.ComponentPairs ??= new List<PreviewData.ComponentPair>();
            data.ElementPairs ??= new List<PreviewData.ElementPair>();
            data.GeomDiffResults ??= new List<PreviewData.GeomDiffResult>();
            data.BrepAttrResults ??= new List<PreviewData.BrepAttrResult>();
            data.InstancePairs ??= new List<PreviewData.InstancePair>();
            
            // Component pairs, each with its dependent rows, are written first. Instance pairs
            // follow in a separate pass because they are not tied to a component pair.
            var componentPairs = _componentPairRepository.GetAllPairInConfiguratorFile(configuratorFile.Id);
            foreach (var compoPair in componentPairs)
            {
                var compoResult = _componentResultRepository.GetByComponentPair(compoPair.Id);
                var integratedResult = _integratedResultRepository.GetByTypedId(ResultType.Component, compoResult.Id);
                
                var compoPairData = new PreviewData.ComponentPair
                {
                    ResultId = (integratedResult.ResultId ?? integratedResult.Id).ToString(),
                    FirstComponentEnfid = await GetComponentEnfIdOrNull(compoPair.FirstComponentId),
                    SecondComponentEnfid = await GetComponentEnfIdOrNull(compoPair.SecondComponentId),
                    Result = compoPair.Result?.ToString(),
                };
                // Dependent rows below copy this ResultId and first enfid. For a one-sided pair
                // with no first component, GetComponentEnfIdOrNull leaves that enfid null.
                data.ComponentPairs.Add(compoPairData);

                var elementPairs = _elementPairRepository.GetAllPairInComponent(compoPair.Id);
                foreach (var elementPair in elementPairs)
                {
                    var elementResult = _elementResultRepository.GetByElementPair(elementPair.Id);
                    var elementIntegratedResult = _integratedResultRepository.GetByTypedId(ResultType.Element, elementResult.Id);
                    
                    var elementPairData = new PreviewData.ElementPair
                    {
                        ResultId = (elementIntegratedResult.ResultId ?? elementIntegratedResult.Id).ToString(),
                        OwnerComponentPairResultId = compoPairData.ResultId,
                        ComponentPairFirstEnfid = compoPairData.FirstComponentEnfid,
                        FirstElementEnfid = await GetElementEnfIdOrNull(elementPair.FirstElementId),
                        SecondElementEnfid = await GetElementEnfIdOrNull(elementPair.SecondElementId),
                        Result = elementPair.Result?.ToString(),
                        PropertyResults = new List<PreviewData.PropertyResult>(),
                    };

                    // Element property results keep their UsingEnf flag, so an import with
                    // regardUsingEnfAsCantCompare can still act on it.
                    foreach (ElementPropertyResult propResult in elementResult.PropertyResults)
                    {
                        var propertyResultData = new PreviewData.PropertyResult
                        {
                            Key = propResult.Key,
                            Result = propResult.Result.ToString(),
                            UsingEnf = propResult.UsingEnf,
                        };

                        elementPairData.PropertyResults.Add(propertyResultData);
                    }

                    data.ElementPairs.Add(elementPairData);
                }
                
                var geomDiffResults = _geomDiffResultRepository.GetAllInComponent(compoPair.Id);
                foreach (GeomDiffResult geomDiffResult in geomDiffResults)
                {
                    var geomDiffIntegratedResult = _integratedResultRepository.GetByTypedId(ResultType.GeomDiff, geomDiffResult.Id);
                    
                    var geomDiffResultData = new PreviewData.GeomDiffResult
                    {
                        ResultId = (geomDiffIntegratedResult.ResultId ?? geomDiffIntegratedResult.Id).ToString(),
                        OwnerComponentPairResultId = compoPairData.ResultId,
                        ComponentPairFirstEnfid = compoPairData.FirstComponentEnfid,
                        GeomDiffType = geomDiffResult.GeomDiffType,
                        GeomDiffId = geomDiffResult.GeomDiffId,
                        FirstProperty = ConvertToGeometryDiffProperty(geomDiffResult.FirstProperty),
                        SecondProperty = ConvertToGeometryDiffProperty(geomDiffResult.SecondProperty),
                        CommonProperty = ConvertToGeometryDiffCommonProperty(geomDiffResult.CommonProperty),
                    };
                    
                    data.GeomDiffResults.Add(geomDiffResultData);
                }

                var brepAttrResults = _brepAttrResultRepository.GetAllInComponent(compoPair.Id);
                foreach (BrepAttrResult brepAttrResult in brepAttrResults)
                {
                    var brepIntegratedResult = _integratedResultRepository.GetByTypedId(ResultType.BrepAttr, brepAttrResult.Id);

                    var brepAttrResultData = new PreviewData.BrepAttrResult()
                    {
                        ResultId = (brepIntegratedResult.ResultId ?? brepIntegratedResult.Id).ToString(),
                        OwnerComponentPairResultId = compoPairData.ResultId,
                        ComponentPairFirstEnfid = compoPairData.FirstComponentEnfid,
                        BrepAttrType = brepAttrResult.BrepAttrType,
                        PropertyKey = brepAttrResult.PropertyKey,
                        ValueType = brepAttrResult.ValueType,
                        Result = brepAttrResult.Result.ToString(),
                        FirstProperty = ConvertToBrepAttrResultProperty(brepAttrResult.FirstProperty),
                        SecondProperty = ConvertToBrepAttrResultProperty(brepAttrResult.SecondProperty),
                    };

                    data.BrepAttrResults.Add(brepAttrResultData);
                }
            }
            
            // Instance pairs are read for the whole configurator file. The one-sided pairs made by
            // the pre-1.6 import path are exported as ordinary pairs with one alias index left
            // null.
            var instancePairs = _instancePairRepository.GetAllPairInConfiguratorFile(configuratorFile.Id);
            foreach (var instancePair in instancePairs)
            {
                var instanceResult = _instanceResultRepository.GetByInstancePair(instancePair.Id);
                var instanceIntegratedResult = _integratedResultRepository.GetByTypedId(ResultType.Instance, instanceResult.Id);

                var instancePairData = new PreviewData.InstancePair
                {
                    ResultId = (instanceIntegratedResult.ResultId ?? instanceIntegratedResult.Id).ToString(),
                    FirstInstanceAliasIndex = await GetInstanceAliasIndexOrNull(instancePair.FirstInstanceId),
                    SecondInstanceAliasIndex = await GetInstanceAliasIndexOrNull(instancePair.SecondInstanceId),
                    Result = instancePair.Result?.ToString(),
                    PropertyResults = new List<PreviewData.PropertyResult>(),
                };

                // Instance property results carry only a key and a result, with no UsingEnf flag.
                foreach (InstancePropertyResult propResult in instanceResult.PropertyResults)
                {
                    var propertyResultData = new PreviewData.PropertyResult
                    {
                        Key = propResult.Key,
                        Result = propResult.Result.ToString(),
                    };

                    instancePairData.PropertyResults.Add(propertyResultData);
                }

                data.InstancePairs.Add(instancePairData);
            }
        }
        
        /// <summary>
        /// Copies a stored geometric-result property into its exchange form. ToList makes new
        /// lists, so the exported object does not share collections with the entity. A null
        /// property, or a null list within it, stays null.
        /// </summary>
        private PreviewData.GeomDiffResultProperty ConvertToGeometryDiffProperty(GeomDiffResultProperty property)
        {
            if (property == null)
                return null;

            return new PreviewData.GeomDiffResultProperty()
            {
                Feature = property.Feature,
                RelatedEnfIds = property.RelatedEnfIds?.ToList(),
                RelatedCadIds = property.RelatedCadIds?.ToList(),
                MinDist = property.MinDist,
                MaxDist = property.MaxDist,
                MaxDistCod = property.MaxDistCod?.ToList(),
                MaxDistCodForDisplay = property.MaxDistCodForDisplay,
                LocalMMBox = property.LocalMMBox?.ToList(),
                DistancesToRelatedEnfId = property.DistancesToRelatedEnfId?.ToList(),
                FeatureNames = property.FeatureNames?.ToList(),
                RelevantVolumeEnfIds = property.RelevantVolumeEnfIds?.ToList(),
            };
        }

        /// <summary>
        /// Returns null for a null property, and otherwise carries only the polygon info.
        /// </summary>
        private PreviewData.GeomDiffResultCommonProperty ConvertToGeometryDiffCommonProperty(GeomDiffResultCommonProperty property)
        {
            if (property == null)
                return null;

            return new PreviewData.GeomDiffResultCommonProperty()
            {
                PolygonInfo = property.PolygonInfo,
            };
        }

        /// <summary>
        /// Same copying rule as the geometric converters: new lists via ToList, and null stays
        /// null.
        /// </summary>
        private PreviewData.BrepAttrResultProperty ConvertToBrepAttrResultProperty(BrepAttrResultProperty property)
        {
            if (property == null)
                return null;

            return new PreviewData.BrepAttrResultProperty()
            {
                Values = property.Values?.ToList(),
                BoundingBox = property.BoundingBox?.ToList(),
                RelatedEnfIds = property.RelatedEnfIds?.ToList(),
                RelatedCadIds = property.RelatedCadIds?.ToList(),
            };
        }
        
        /// <summary>
        /// Flattens each grouping result's candidate pairs into alternating alias indexes, first
        /// and then second, into one shared PersistentIdAliases list. This is the layout that
        /// PutGroupingResultDataIntoPreviewData decodes on import.
        /// </summary>
        private async Task ExportGroupingResults(ConfiguratorFile configuratorFile, GroupingResultData.GroupingResultData data)
        {
            data.PersistentIdAliases ??= new List<string>();
            data.GroupingResults ??= new List<GroupingResultData.GroupingResult>();
            
            // The projection keeps only the three fields written out. It is enumerated once, by
            // the loop below.
            var groupingResults = _groupingResultRepository.GetAllInConfiguratorFile(configuratorFile.Id).AsQueryable().AsNoTracking()
                .Select(x => new
                {
                    ElementType = x.ElementType,
                    PropertyKey = x.PropertyKey,
                    CandidatePairs = x.CandidatePairs,
                });
            
            foreach (var groupingResult in groupingResults)
            {
                var groupingResultData = new GroupingResultData.GroupingResult();

                groupingResultData.ElementType = groupingResult.ElementType;
                groupingResultData.PropertyKey = groupingResult.PropertyKey;
                groupingResultData.CandidatePairs = new List<int>();
                
                foreach (var candidatePair in groupingResult.CandidatePairs)
                {
                    // The literal "Component" must match the check in CreateGroupingResult. Any
                    // other element type is treated as element ids on both sides.
                    if (groupingResult.ElementType == "Component")
                    {
                        var firstEnfid = await GetComponentEnfId(candidatePair.FirstId);
                        groupingResultData.CandidatePairs.Add(GetPersistentIdAlias(data.PersistentIdAliases, firstEnfid));
                        
                        var secondEnfid = await GetComponentEnfId(candidatePair.SecondId);
                        groupingResultData.CandidatePairs.Add(GetPersistentIdAlias(data.PersistentIdAliases, secondEnfid));   
                    }
                    else
                    {
                        var firstEnfid = await GetElementEnfId(candidatePair.FirstId);
                        groupingResultData.CandidatePairs.Add(GetPersistentIdAlias(data.PersistentIdAliases, firstEnfid));
                        
                        var secondEnfid = await GetElementEnfId(candidatePair.SecondId);
                        groupingResultData.CandidatePairs.Add(GetPersistentIdAlias(data.PersistentIdAliases, secondEnfid));
                    }
                }
                
                data.GroupingResults.Add(groupingResultData);
            }
        }

        /// <summary>
        /// Returns the position of enfid in the alias list, appending it first if it is absent. For
        /// example, the enfids A, B, A in turn against an empty list return 0, 1, 0 and leave [A,
        /// B]. The lookup is a linear IndexOf.
        /// </summary>
        private int GetPersistentIdAlias(List<string> idAlias, string enfid)
        {
            int idx = idAlias.IndexOf(enfid);
            if (idx < 0)
            {
                idx = idAlias.Count;
                idAlias.Add(enfid);
            }
            
            return idx;
        }
        
        /// <summary>
        /// IsEnabled is written as "compare" and a disabled setting as an empty string.
        /// CreateElementTypeSetting reverses this by treating only "compare" as enabled.
        /// </summary>
        private void ExportElementTypeSettings(ConfiguratorFile configuratorFile, PreviewData.PreviewData data)
        {
            data.ElementTypeSettings ??= new List<PreviewData.ElementTypeSetting>();
            var elementTypeSettings = _elementTypeSettingRepository.GetAllInConfiguratorFile(configuratorFile.Id).AsQueryable().AsNoTracking().Select(x => new { x.TypeKey, x.IsEnabled });

            foreach (var s in elementTypeSettings)
            {
                var elementTypeSetting = new PreviewData.ElementTypeSetting();
                data.ElementTypeSettings.Add(elementTypeSetting);

                elementTypeSetting.ElementType = s.TypeKey;
                elementTypeSetting.ExecutionType = s.IsEnabled ? "compare" : "";
            }
        }
        
        private void ExportExecutionProperties(ConfiguratorFile configuratorFile, PreviewData.PreviewData data)
        {
            data.ExecutionProperties ??= new List<PreviewData.ExecutionProperty>();
            var executionProperties = _executionPropertyRepository.GetAllInConfiguratorFile(configuratorFile.Id).AsQueryable().AsNoTracking().Select(x => new { x.Key, x.Value });

            foreach (var s in executionProperties)
            {
                var executionProperty = new PreviewData.ExecutionProperty();
                data.ExecutionProperties.Add(executionProperty);

                executionProperty.Key = s.Key;
                executionProperty.Value = s.Value;
            }
        }

        /// <summary>
        /// Settings are written in the order the repository returns them. The order number stored
        /// on import is not written out.
        /// </summary>
        private void ExportValidationSettings(ConfiguratorFile configuratorFile, PreviewData.PreviewData data)
        {
            data.ValidationSettings ??= new List<PreviewData.ValidationSetting>();
            var validationSettings = _validationSettingRepository.GetAllInConfiguratorFile(configuratorFile.Id).AsQueryable().AsNoTracking().Select(x => new { x.Key, x.Name, x.Value });

            foreach (var s in validationSettings)
            {
                var validationSetting = new PreviewData.ValidationSetting();
                data.ValidationSettings.Add(validationSetting);

                validationSetting.Key = s.Key;
                validationSetting.Name = s.Name;
                validationSetting.Value = s.Value;
            }
        }
        
        /// <summary>
        /// Looks up the component by id. A missing component makes the EnfId read throw, which ends
        /// the export in its catch.
        /// </summary>
        private async ValueTask<string> GetComponentEnfId(Guid componentId)
        {
            var component = await _componentRepository.GetAsync(componentId);
            return component.EnfId;
        }

        /// <summary>
        /// A null id gives a null enfid, which is how a missing side of a one-sided pair is
        /// written.
        /// </summary>
        private async ValueTask<string> GetComponentEnfIdOrNull(Guid? componentId)
        {
            if (componentId == null)
            {
                return null;
            }

            return await GetComponentEnfId(componentId.Value);
        }

        /// <summary>
        /// Same pattern as GetComponentEnfId, for elements. It is also used for an instance's
        /// original element and for grouping candidates that are not components.
        /// </summary>
        private async ValueTask<string> GetElementEnfId(Guid elementId)
        {
            var element = await _elementRepository.GetAsync(elementId);
            return element.EnfId;
        }

        private async ValueTask<string> GetElementEnfIdOrNull(Guid? elementId)
        {
            if (elementId == null)
            {
                return null;
            }

            return await GetElementEnfId(elementId.Value);
        }

        /// <summary>
        /// Instances are referred to in the documents by alias index rather than by id. This turns
        /// a stored id back into that index.
        /// </summary>
        private async ValueTask<int> GetInstanceAliasIndex(Guid instanceId)
        {
            var instance = await _instanceRepository.GetAsync(instanceId);
            return instance.AliasIndex;
        }

        /// <summary>
        /// A null id gives a null alias index, matching the null sides that Import skips when it
        /// fills its alias-index sets.
        /// </summary>
        private async ValueTask<int?> GetInstanceAliasIndexOrNull(Guid? instanceId)
        {
            if (instanceId == null)
            {
                return null;
            }

            return await GetInstanceAliasIndex(instanceId.Value);
        }

        /// <summary>
        /// Components must be inserted before elements, because CreateElement finds its owner in
        /// the cache that CreateComponent fills. All instances are created and linked to their
        /// children before any instance is inserted.
        /// </summary>
        private Model ImportModel(PreviewData.ModelData data, ImportCache cache, ImportCache.ModelSide modelSide)
        {
            Model model = _modelRepository.Add(new Model(data.Model.CadFile, data.Model.CadId, data.Model.CadSize, data.Model.CadVersion, data.Model.ExecutedCadVersion));
            
            // Both Selects are lazy, so the caching inside CreateComponent and CreateElement
            // happens while BulkInsert enumerates. That makes the order of these two calls the
            // order of caching.
            _componentRepository.BulkInsert(data.Components.Select(x => CreateComponent(model, x, cache, modelSide)));
            _elementRepository.BulkInsert(data.Elements.Select(x => CreateElement(x, cache, modelSide)));

            var instances = new List<Instance>();
            // Every instance is visited, but CreateInstances returns early for one already built
            // as some child's parent. Each alias index is therefore created exactly once, and
            // parents are always added to the list before their children.
            data.Instances.ForEach(x =>
            {
                CreateInstances(data.Instances, x, cache, modelSide, ref instances);
            });

            // Runs after every instance of this side exists, so each child alias index can be
            // resolved, and before the insert, so the child ids are stored with the rows.
            SetChildInstances(data.Instances, cache, modelSide);
            _instanceRepository.BulkInsert(instances);
            
            return model;
        }

        /// <summary>
        /// The component is cached under its model side, so the same enfid on both models stays
        /// apart.
        /// </summary>
        private Component CreateComponent(Model model, PreviewData.Component data, ImportCache cache, ImportCache.ModelSide modelSide)
        {
            Component component = new Component(model, Enumeration.FromDisplayName<ComponentType>(data.ComponentType), data.Name, data.Enfid, data.Cadid,
                data.GeometryType, Domain.Type.BoundingBox.Parse(data.BoundingBox));

            cache.Cache(component, modelSide);
            
            return component;
        }

        /// <summary>
        /// The owner component is taken from the same side's cache by enfid, so the owner must
        /// appear in this model's component list.
        /// </summary>
        private Element CreateElement(PreviewData.Element data, ImportCache cache, ImportCache.ModelSide modelSide)
        {
            var properties = data.Properties.Select(x => new ElementProperty(
                key:x.Key,
                valueType:x.ValueType,
                category:x.Category,
                value:x.Value,
                displayValue:x.DisplayValue));
            
            Element element = new Element(cache.GetComponent(data.OwnerComponent, modelSide), data.Type, data.Name, data.Enfid, data.Cadid,
                Domain.Type.BoundingBox.Parse(data.BoundingBox), Domain.Type.ReferencePlane.Parse(data.ReferencePlane), properties);

            cache.Cache(element, modelSide);
            
            return element;
        }

        /// <summary>
        /// Builds an instance after its parent chain, recursing upward. For example, with C (alias
        /// 2, parent 1), B (alias 1, parent 0) and A (alias 0, no parent), visiting C first builds
        /// A, then B, then C. Later visits of B and A return at the cache check.
        /// </summary>
        private void CreateInstances(List<PreviewData.Instance> allData, PreviewData.Instance data, ImportCache cache, ImportCache.ModelSide modelSide, ref List<Instance> instances)
        {            
            Instance instance = cache.GetInstance(data.AliasIndex, modelSide);
            if (instance != null)
            {
                return;
            }
            
            if (data.ParentInstanceAliasIndex != null)
            {
                // If the parent alias index is not in the list, Find returns null and the
                // recursive call throws when it reads that null's fields.
                PreviewData.Instance parentData = allData.Find(x => x.AliasIndex == data.ParentInstanceAliasIndex.Value);
                CreateInstances(allData, parentData, cache, modelSide, ref instances);
            }
            
            var parentInstance = data.ParentInstanceAliasIndex != null ? cache.GetInstance(data.ParentInstanceAliasIndex.Value, modelSide) : null;
            // The original element is looked up by enfid on the same side. No
            // OriginalInstanceEnfid means the instance is built without an element.
            var element = data.OriginalInstanceEnfid != null ? cache.GetElement(data.OriginalInstanceEnfid, modelSide) : null;
            var properties = data.Properties.Select(x => new InstanceProperty(x.Key, x.ValueType, x.Value, x.DisplayValue));

            Instance newInstance = new Instance(cache.GetComponent(data.OriginalComponentEnfid, modelSide), 
                element,
                parentInstance,
                data.AliasIndex, data.Enfid, 
                Domain.Type.BoundingBox.Parse(data.GlobalBoundingBox), Domain.Type.InstanceMatrix.Parse(data.GlobalInstanceMatrix),
                properties);
            
            // The instance is cached before it is returned, so child instances visited later find
            // their parent through GetInstance.
            cache.Cache(newInstance, modelSide);
            instances.Add(newInstance);
        }

        /// <summary>
        /// Converts each instance's child alias indexes into the ids of the instances created for
        /// this model side. An unknown alias index makes GetInstance return null, so reading its Id
        /// throws and the import fails.
        /// </summary>
        private void SetChildInstances(List<PreviewData.Instance> allData, ImportCache cache, ImportCache.ModelSide modelSide)
        {
            allData.ForEach(data =>
            {
                if (data.ChildInstanceAliasIndexes != null && data.ChildInstanceAliasIndexes.Count > 0)
                {
                    Instance parentInstance = cache.GetInstance(data.AliasIndex, modelSide);
                    var childInstanceIds = data.ChildInstanceAliasIndexes.Select(x => cache.GetInstance(x, modelSide).Id);
                    parentInstance.SetChildInstanceIds(childInstanceIds);
                }
            });
        }
        
        /// <summary>
        /// PullComponent is used for the pair sides, whereas elements and grouping use GetComponent.
        /// The difference lies in ImportCache. The pair is cached under its ResultId and both
        /// enfids, so that element pairs and results can find their owner later.
        /// </summary>
        private ComponentPair CreateComponentPair(PreviewData.ComponentPair data, ConfiguratorFile configuratorFile, ImportCache cache)
        {
            var componentPair = new ComponentPair(configuratorFile,
                cache.PullComponent(data.FirstComponentEnfid, ImportCache.ModelSide.First), 
                cache.PullComponent(data.SecondComponentEnfid, ImportCache.ModelSide.Second),
                data.Result != null ? Enumeration.FromDisplayName<Domain.Type.Result>(data.Result) : null);
            cache.Cache(data.ResultId, data.FirstComponentEnfid, data.SecondComponentEnfid, componentPair);

            return componentPair;
        }

        /// <summary>
        /// Builds the pair and its result together. The owner component pair comes from the cache,
        /// and each side's element comes from its own model's cache. Missing property results give
        /// a result with no property results.
        /// </summary>
        private (ElementPair, ElementResult) CreateElementPairAndResult(PreviewData.ElementPair data, ConfiguratorFile configuratorFile, ImportCache cache, bool regardUsingEnfAsCantCompare)
        {
            var elementPair = new ElementPair(cache.GetComponentPair(data.OwnerComponentPairResultId, data.ComponentPairFirstEnfid), 
                cache.PullElement(data.FirstElementEnfid, ImportCache.ModelSide.First),
                cache.PullElement(data.SecondElementEnfid, ImportCache.ModelSide.Second),
                data.Result != null ? Enumeration.FromDisplayName<Domain.Type.Result>(data.Result) : null);

            var elementPropertyResults = data.PropertyResults ?? new List<PreviewData.PropertyResult>();
            var elementResult = new ElementResult(configuratorFile, elementPair, elementPropertyResults.Select(x => new ElementPropertyResult(x.Key, GetResult(x, regardUsingEnfAsCantCompare), x.UsingEnf)));
            
            return (elementPair, elementResult);
        }
        
        /// <summary>
        /// UsingEnf combined with the import flag overrides whatever result was written. For
        /// example, a property written as matching with UsingEnf true is stored as CantCompare when
        /// the flag is on. Otherwise the written name is converted.
        /// </summary>
        private Domain.Type.Result GetResult(PreviewData.PropertyResult propertyResult, bool regardUsingEnfAsCantCompare)
        {
            if (propertyResult.UsingEnf && regardUsingEnfAsCantCompare)
            {
                return Domain.Type.Result.CantCompare;
            }
            
            return Enumeration.FromDisplayName<Domain.Type.Result>(propertyResult.Result);
        }

        /// <summary>
        /// Unlike element results, instance property results are taken as written. The UsingEnf
        /// flag and regardUsingEnfAsCantCompare are not applied to them.
        /// </summary>
        private (InstancePair, InstanceResult) CreateInstancePairAndResult(PreviewData.InstancePair data,
            ConfiguratorFile configuratorFile, ImportCache cache)
        {
            var instancePair = new InstancePair(configuratorFile, 
                cache.PullInstance(data.FirstInstanceAliasIndex, ImportCache.ModelSide.First), 
                cache.PullInstance(data.SecondInstanceAliasIndex, ImportCache.ModelSide.Second),
                data.Result != null ? Enumeration.FromDisplayName<Domain.Type.Result>(data.Result) : null);

            var instancePropertyResults = data.PropertyResults ?? new List<PreviewData.PropertyResult>();
            var instanceResult = new InstanceResult(configuratorFile, instancePair, instancePropertyResults.Select(x => new InstancePropertyResult(x.Key, Enumeration.FromDisplayName<Domain.Type.Result>(x.Result))));

            return (instancePair, instanceResult);
        }

        /// <summary>
        /// Adds a one-sided pair for each element whose owner component is paired on this side but
        /// which appears in no element pair on this side. For example, if the first model's
        /// component C1 is paired and only its element E1 is paired, E2 gets the pair (E2, none)
        /// under C1's pair, with every property SourceOnly.
        /// </summary>
        private void CollectUnpairedElements(PreviewData.ModelData modelData, ConfiguratorFile configuratorFile, 
            HashSet<string> componentPairSideEnfids, HashSet<string> elementPairSideEnfids,
            List<LorreVex.Report.Domain.Mapping.ElementPairAggregate.ElementPair> elementPairs, List<ElementResult> elementResults,
            ImportCache cache,
            Domain.Type.Result result)
        {
            modelData.Elements.ForEach(x =>
            {
                if (componentPairSideEnfids.Contains(x.OwnerComponent) && !elementPairSideEnfids.Contains(x.Enfid))
                {
                    // The owner pair is looked up by this side's enfid, so a SourceOnly run
                    // searches first enfids and a TargetOnly run searches second ones.
                    var compoPair = result == Domain.Type.Result.SourceOnly ? cache.GetComponentPairByFirstEnfId(x.OwnerComponent) : cache.GetComponentPairBySecondEnfId(x.OwnerComponent);

                    var elementPair = new LorreVex.Report.Domain.Mapping.ElementPairAggregate.ElementPair(compoPair, 
                        result == Domain.Type.Result.SourceOnly ? cache.PullElement(x.Enfid, ImportCache.ModelSide.First) : null, 
                        result == Domain.Type.Result.TargetOnly ? cache.PullElement(x.Enfid, ImportCache.ModelSide.Second) : null,
                        null);
                    // Every property of the element gets the one-sided result with UsingEnf false,
                    // so regardUsingEnfAsCantCompare never changes these results.
                    var elementResult = new ElementResult(configuratorFile, elementPair, x.Properties.Select(e => new ElementPropertyResult(e.Key, result, false)));
                    
                    elementPairs.Add(elementPair);
                    elementResults.Add(elementResult);
                }
            });
        }

        /// <summary>
        /// Adds a one-sided component pair for each component not named on this side of any file
        /// pair. It also adds a one-sided element pair for every element that component owns, with
        /// every property result set to the given result.
        /// </summary>
        private void CollectUnpairedComponents(PreviewData.ModelData modelData, ConfiguratorFile configuratorFile, 
            HashSet<string> componentPairSideEnfids,
            List<LorreVex.Report.Domain.Mapping.ComponentPairAggregate.ComponentPair> componentPairs, List<LorreVex.Report.Domain.Mapping.ElementPairAggregate.ElementPair> elementPairs, List<ElementResult> elementResults,
            ImportCache cache,
            Domain.Type.Result result)
        {
            modelData.Components.ForEach(x =>
            {
                if (!componentPairSideEnfids.Contains(x.Enfid))
                {
                    // The pair is built directly instead of through CreateComponentPair, so it
                    // gets no ResultId entry, and its integrated row has a null ResultId.
                    var componentPair = new LorreVex.Report.Domain.Mapping.ComponentPairAggregate.ComponentPair(
                        configuratorFile,
                        result == Domain.Type.Result.SourceOnly ? cache.PullComponent(x.Enfid, ImportCache.ModelSide.First) : null,
                        result == Domain.Type.Result.TargetOnly ? cache.PullComponent(x.Enfid, ImportCache.ModelSide.Second) : null,
                        null);
                    
                    componentPairs.Add(componentPair);
                    
                    // Each element of the model is checked against this component's enfid, so only
                    // elements owned by the unpaired component get pairs here.
                    modelData.Elements.ForEach(elem => 
                    {
                        if (elem.OwnerComponent == x.Enfid)
                        {
                            var elementPair = new LorreVex.Report.Domain.Mapping.ElementPairAggregate.ElementPair(
                                componentPair,
                                result == Domain.Type.Result.SourceOnly ? cache.PullElement(elem.Enfid, ImportCache.ModelSide.First) : null,
                                result == Domain.Type.Result.TargetOnly ? cache.PullElement(elem.Enfid, ImportCache.ModelSide.Second) : null,
                                null);
                            var elementResult = new ElementResult(configuratorFile, elementPair, elem.Properties.Select(e => new ElementPropertyResult(e.Key, result, false)));
                            
                            elementPairs.Add(elementPair);
                            elementResults.Add(elementResult);
                        }
                    });
                }
            });
        }
        
        /// <summary>
        /// Adds a one-sided instance pair for each instance of this model whose alias index is
        /// absent from the given set. Every property result is set to the given one-sided result.
        /// </summary>
        private void CollectUnpairedInstances(PreviewData.ModelData modelData, ConfiguratorFile configuratorFile, 
            HashSet<int> instancePairSideAliasIndexes,
            List<LorreVex.Report.Domain.Mapping.InstancePairAggregate.InstancePair> instancePairs, List<InstanceResult> instanceResults,
            ImportCache cache,
            Domain.Type.Result result)
        {
            modelData.Instances.ForEach(x =>
            {
                // Paired status is decided by alias index on this side only. Instance pairs whose
                // side was null never mark anything as paired. The pair takes the instance of this
                // side alone, as alias indexes of the two models are unrelated.
                if (!instancePairSideAliasIndexes.Contains(x.AliasIndex))
                {
                    var instancePair = new LorreVex.Report.Domain.Mapping.InstancePairAggregate.InstancePair(configuratorFile, 
                        result == Domain.Type.Result.SourceOnly ? cache.PullInstance(x.AliasIndex, ImportCache.ModelSide.First) : null,
                        result == Domain.Type.Result.TargetOnly ? cache.PullInstance(x.AliasIndex, ImportCache.ModelSide.Second) : null,
                        null);
                    var instanceResult = new InstanceResult(configuratorFile, instancePair, x.Properties.Select(e => new InstancePropertyResult(e.Key, result)));

                    instancePairs.Add(instancePair);
                    instanceResults.Add(instanceResult);
                }
            });
        }

        /// <summary>
        /// The owner is found through the same ResultId and first-enfid keys that the export
        /// writes. The owner's component pair must therefore be among the file's component pairs.
        /// </summary>
        private GeomDiffResult CreateGeomDiffResult(PreviewData.GeomDiffResult data, ConfiguratorFile configuratorFile, ImportCache cache)
        {
            return new GeomDiffResult(configuratorFile, 
                cache.GetComponentPair(data.OwnerComponentPairResultId, data.ComponentPairFirstEnfid),
                data.GeomDiffType, 
                data.GeomDiffId,
                CreateGeomDiffResultProperty(data.FirstProperty),
                CreateGeomDiffResultProperty(data.SecondProperty),
                CreateGeomDiffResultCommonProperty(data.CommonProperty));
        }

        /// <summary>
        /// The list forms of the maximum-distance coordinate and the local box are parsed into
        /// domain types. The other lists are passed on as they are.
        /// </summary>
        private GeomDiffResultProperty CreateGeomDiffResultProperty(PreviewData.GeomDiffResultProperty data)
        {
            if(data == null)
                return null;

            return new GeomDiffResultProperty(
                data.Feature, 
                data.MinDist, 
                data.MaxDist, 
                Domain.Type.Point3D.ParseFromList(data.MaxDistCod), 
                data.MaxDistCodForDisplay, 
                Domain.Type.BoundingBox.ParseFromList(data.LocalMMBox), 
                data.RelatedEnfIds, 
                data.RelatedCadIds, 
                data.DistancesToRelatedEnfId,
                data.FeatureNames,
                data.RelevantVolumeEnfIds);
        }
        
        private GeomDiffResultCommonProperty CreateGeomDiffResultCommonProperty(PreviewData.GeomDiffResultCommonProperty data)
        {
            if(data == null)
                return null;
            
            return new GeomDiffResultCommonProperty(data.PolygonInfo);
        }
        
        /// <summary>
        /// Unlike pair results, the B-rep Result has no null check before it is converted, so the
        /// file must supply it.
        /// </summary>
        private BrepAttrResult CreateBrepAttrResult(PreviewData.BrepAttrResult data, ConfiguratorFile configuratorFile, ImportCache cache)
        {
            return new BrepAttrResult(configuratorFile, 
                cache.GetComponentPair(data.OwnerComponentPairResultId, data.ComponentPairFirstEnfid), 
                data.BrepAttrType,
                data.PropertyKey,
                data.ValueType,
                Enumeration.FromDisplayName<Domain.Type.Result>(data.Result),
                CreateBrepAttrResultProperty(data.FirstProperty),
                CreateBrepAttrResultProperty(data.SecondProperty));
        }

        private BrepAttrResultProperty CreateBrepAttrResultProperty(PreviewData.BrepAttrResultProperty data)
        {
            if(data == null)
                return null;
            
            return new BrepAttrResultProperty(data.Values, 
                Domain.Type.BoundingBox.ParseFromList(data.BoundingBox), 
                data.RelatedEnfIds, 
                data.RelatedCadIds);
        }
        
        /// <summary>
        /// Candidates are resolved by enfid, with the first side from the first model and the
        /// second from the second. The literal "Component" selects component ids, and any other
        /// type selects element ids. The Select is lazy and runs when the grouping result is
        /// enumerated.
        /// </summary>
        private GroupingResult CreateGroupingResult(PreviewData.GroupingResult data, ConfiguratorFile configuratorFile, ImportCache cache)
        {
            IEnumerable<GroupingResultCandidatePair> candidatePairs;
            if (data.ElementType == "Component")
            {
                candidatePairs = data.CandidatePairs
                    .Select(x => new GroupingResultCandidatePair(
                        cache.GetComponent(x.FirstEnfid, ImportCache.ModelSide.First).Id,
                        cache.GetComponent(x.SecondEnfid, ImportCache.ModelSide.Second).Id));
            }
            else
            {
                candidatePairs = data.CandidatePairs
                    .Select(x => new GroupingResultCandidatePair(
                        cache.GetElement(x.FirstEnfid, ImportCache.ModelSide.First).Id,
                        cache.GetElement(x.SecondEnfid, ImportCache.ModelSide.Second).Id));
            }
            
            return new GroupingResult(configuratorFile, data.ElementType, data.PropertyKey, candidatePairs);
        }
        
        /// <summary>
        /// Only the exact text "compare" enables the type. An empty, null or any other value is
        /// stored as disabled.
        /// </summary>
        private ElementTypeSetting CreateElementTypeSetting(PreviewData.ElementTypeSetting data, ConfiguratorFile configuratorFile)
        {
            return new ElementTypeSetting(configuratorFile, data.ElementType, data.ExecutionType == "compare");
        }

        private ExecutionProperty CreateExecutionProperty(PreviewData.ExecutionProperty data, ConfiguratorFile configuratorFile)
        {
            return new ExecutionProperty(configuratorFile, data.Key, data.Value);
        }

        /// <summary>
        /// order is the item's position in the file's list, supplied by the indexed Select in
        /// Import.
        /// </summary>
        private ValidationSetting CreateValidationSetting(PreviewData.ValidationSetting data, ConfiguratorFile configuratorFile, int order)
        {
            return new ValidationSetting(configuratorFile, data.Key, data.Name, data.Value, order);
        }
    }
}
