/*
 * Declares the conversion between a configurator file and its preview data plus grouping result
 * data: Import builds the file from both, and Export hands both back asynchronously.
 */
using LorreVex.Report.API.Application.GroupingResultData;
using LorreVex.Report.API.Application.PreviewData;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using System.Threading.Tasks;

namespace LorreVex.Report.API.Application
{
    public interface IPreviewDataHandler
    {
        ConfiguratorFile Import(PreviewData.PreviewData previewData,
            GroupingResultData.GroupingResultData groupingResultData, bool regardUsingEnfAsCantCompare);

        Task<(PreviewData.PreviewData PreviewData, GroupingResultData.GroupingResultData GroupingResultData)> Export(ConfiguratorFile configuratorFile);
    }
}
