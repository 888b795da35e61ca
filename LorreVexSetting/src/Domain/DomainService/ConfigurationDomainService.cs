/*
 * Answers whether a draft already holds a setting of a given kind under a given key, so that the
 * aggregates' CreateNew factories can refuse duplicates before any edit starts. Each check awaits
 * the matching repository's Find and reports true when the result is not null. For the
 * repositories whose Find says so, the draft's base versions are searched too, so a key that comes
 * from a base version also counts as existing. The service keeps no state beyond the six
 * repositories it is given.
 */
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.ElementExtractionSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.DomainService
{
    /// <summary>
    /// Rules across the settings of a configuration's drafts: a draft holds at most one setting of
    /// each kind per key.
    /// </summary>
    public class ConfigurationDomainService
    {
        /// <summary>
        /// One repository per setting kind that the service can check. They are set once in the
        /// constructor and only read afterwards.
        /// </summary>
        private readonly IElementTypeSettingRepository _elementTypeSettingRepository;
        private readonly IMappingSettingRepository _mappingSettingRepository;
        private readonly IGroupingSettingRepository _groupingSettingRepository;
        private readonly IComparingSettingRepository _comparingSettingRepository;
        private readonly ICategoryComparisonFilterRepository _categoryComparisonFilterRepository;
        private readonly IElementExtractionSettingRepository _elementExtractionSettingRepository;

        public ConfigurationDomainService(
            IElementTypeSettingRepository elementTypeSettingRepository,
            IMappingSettingRepository mappingSettingRepository,
            IGroupingSettingRepository groupingSettingRepository,
            IComparingSettingRepository comparingSettingRepository,
            ICategoryComparisonFilterRepository categoryComparisonFilterRepository,
            IElementExtractionSettingRepository elementExtractionSettingRepository)
        {
            // A missing repository fails here with ArgumentNullException, so the check methods can
            // use their fields without null tests.
            _elementTypeSettingRepository = elementTypeSettingRepository ?? throw new ArgumentNullException(nameof(elementTypeSettingRepository));
            _mappingSettingRepository = mappingSettingRepository ?? throw new ArgumentNullException(nameof(mappingSettingRepository));
            _groupingSettingRepository = groupingSettingRepository ?? throw new ArgumentNullException(nameof(groupingSettingRepository));
            _comparingSettingRepository = comparingSettingRepository ?? throw new ArgumentNullException(nameof(comparingSettingRepository));
            _categoryComparisonFilterRepository = categoryComparisonFilterRepository ?? throw new ArgumentNullException(nameof(categoryComparisonFilterRepository));
            _elementExtractionSettingRepository = elementExtractionSettingRepository ?? throw new ArgumentNullException(nameof(elementExtractionSettingRepository));
        }

        /// <summary>
        /// Element type settings are keyed by draft and type key only, so one setting per type key
        /// is allowed in each draft.
        /// </summary>
        public async Task<bool> IsElementTypeSettingExist(Guid draftId, string typeKey)
            => await _elementTypeSettingRepository.Find(draftId, typeKey) != null;

        /// <summary>
        /// Mapping, grouping and comparing settings are keyed by the triple of draft, type key and
        /// property key.
        /// </summary>
        public async Task<bool> IsMappingSettingExist(Guid draftId, string typeKey, string propertyKey)
            => await _mappingSettingRepository.Find(draftId, typeKey, propertyKey) != null;

        /// <summary>
        /// GroupingSetting.CreateNew calls this check with property.Key as the property key.
        /// </summary>
        public async Task<bool> IsGroupingSettingExist(Guid draftId, string typeKey, string propertyKey)
            => await _groupingSettingRepository.Find(draftId, typeKey, propertyKey) != null;

        public async Task<bool> IsComparingSettingExist(Guid draftId, string typeKey, string propertyKey)
            => await _comparingSettingRepository.Find(draftId, typeKey, propertyKey) != null;

        /// <summary>
        /// Category comparison filters use a category string in the third position, where the other
        /// settings put the property key.
        /// </summary>
        public async Task<bool> IsCategoryComparisonFilterExist(Guid draftId, string typeKey, string category)
            => await _categoryComparisonFilterRepository.Find(draftId, typeKey, category) != null;

        /// <summary>
        /// Like the element type check, this uses only the draft and the type key.
        /// </summary>
        public async Task<bool> IsElementExtractionSettingExist(Guid draftId, string typeKey)
            => await _elementExtractionSettingRepository.Find(draftId, typeKey) != null;
    }
}
