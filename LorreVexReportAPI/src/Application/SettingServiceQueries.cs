/*
 * Calls the setting service over HTTP through the shared HttpClientHolder client to read revision
 * sets and logic snippets, download customization files into a folder and upload a customization
 * table. Each call builds its URL from the given base URL. Any status other than 200 OK throws an
 * exception that names the URL. JSON replies are read with Utf8Json in camel case, except the
 * upload reply, which Newtonsoft.Json parses. DownloadCustomizeTable takes the DraftRevisionSet
 * that GetRevision returns, since its URL carries each draft ID and revision from it.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using LorreVex.Report.API.DTO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Utf8Json;
using Utf8Json.Resolvers;

namespace LorreVex.Report.API.Application;

public class SettingServiceQueries(IServiceProvider _serviceProvider)
{
    private readonly ILogger _logger = _serviceProvider.GetRequiredService<ILogger<SettingServiceQueries>>();

    /// <summary>
    /// The draft revision is appended only when given; without it the URL has just the draft ID.
    /// Only 200 is accepted, so a 201 or any other success code also throws.
    /// </summary>
    public async Task<DTO.DraftRevisionSet> GetRevision(string settingServiceUrl, Guid configurationId, Guid validationSettingDraftId, int? validationSettingRevision)
    {
        var url = $"{settingServiceUrl}/api/v1/settings/configurations/{configurationId}/revision?validationSettingDraftId={validationSettingDraftId}";
        if (validationSettingRevision != null)
        {
            url += $"&validationSettingDraftRevision={validationSettingRevision}";
        }
        using var response = await HttpClientHolder.HttpClient.GetAsync(url);
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception("failed to get draft setting from " + url);
        }

        // The body is deserialized straight from the stream, mapping camel-case JSON names onto
        // the DTO members.
        using var stream = await response.Content.ReadAsStreamAsync();
        return await Utf8Json.JsonSerializer.DeserializeAsync<DTO.DraftRevisionSet>(stream, StandardResolver.CamelCase);
    }

    /// <summary>
    /// The validation draft and both extraction drafts are always sent; the customize utility draft
    /// is added only when the revision set has one.
    /// </summary>
    public async Task DownloadCustomizeTable(string settingServiceUrl, Guid settingConfigurationId, DTO.DraftRevisionSet revisions, string customizeFolder)
    {
        var url = $"{settingServiceUrl}/api/v1/settings/draft/export/{settingConfigurationId}";
        url += $"?validationSettingDraftId={revisions.Validation.DraftId}";
        url += $"&validationSettingDraftRevision={revisions.Validation.Revision}";
        url += $"&extractionSettingDraftIdForFirstModel={revisions.ExtractionForFirstModel.DraftId}";
        url += $"&extractionSettingDraftRevisionForFirstModel={revisions.ExtractionForFirstModel.Revision}";
        url += $"&extractionSettingDraftIdForSecondModel={revisions.ExtractionForSecondModel.DraftId}";
        url += $"&extractionSettingDraftRevisionForSecondModel={revisions.ExtractionForSecondModel.Revision}";
        if (revisions.CustomizeUtility != null)
        {
            url += $"&customizeUtilityDraftId={revisions.CustomizeUtility.DraftId}";
            url += $"&customizeUtilityDraftRevision={revisions.CustomizeUtility.Revision}";
        }
        

        using var response = await HttpClientHolder.HttpClient.GetAsync(url);
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception("failed to get draft setting from " + url);
        }

        // The whole archive is first written to setting.zip in the target folder, replacing any
        // earlier file of that name, and it stays there after extraction.
        var filePath = Path.Combine(customizeFolder, "setting.zip");
        using (var stream = await response.Content.ReadAsStreamAsync())
        using (var tempStream = new FileStream(filePath, FileMode.Create))
        {
            await stream.CopyToAsync(tempStream);
        }

        using (var archive = ZipFile.OpenRead(filePath))
        {
            // "customize_table.csv" ファイルを検索
            var csvEntry = archive.Entries.FirstOrDefault(x => x.FullName.Equals("customize_table.csv", StringComparison.OrdinalIgnoreCase));
            // Entries match on their full name ignoring case, so a file inside a subfolder of the
            // archive is not found.
            var customizeUtility = archive.Entries.FirstOrDefault(x => x.FullName.Equals("customize_utility.rb", StringComparison.OrdinalIgnoreCase));
            var parameterFile = archive.Entries.FirstOrDefault(x => x.FullName.Equals("cadvalidator.prm", StringComparison.OrdinalIgnoreCase));
            // Both required files are checked before anything is extracted, so a missing one
            // throws with only setting.zip written. The parameter file is optional and is copied
            // only when present.
            if (csvEntry == null)
            {
                throw new Exception("customize_table.csv not found");
            }
            if (customizeUtility == null)
            {
                throw new Exception("customize_utility.rb not found");
            }

            // "customize_table.csv" ファイルを outputpath に保存
            using (var stream = csvEntry.Open())
            using (var tempStream = new FileStream(Path.Combine(customizeFolder, "customize_table.csv"), FileMode.Create))
            {
                await stream.CopyToAsync(tempStream);
            }

            using (var stream = customizeUtility.Open())
            using (var tempStream = new FileStream(Path.Combine(customizeFolder, "customize_utility.rb"), FileMode.Create))
            {
                await stream.CopyToAsync(tempStream);
            }

            if (parameterFile != null)
            {
                using var stream = parameterFile.Open();
                using var tempStream = new FileStream(Path.Combine(customizeFolder, "cadvalidator.prm"), FileMode.Create);
                await stream.CopyToAsync(tempStream);
            }
        }
    }

    /// <summary>
    /// Saves the response body unchanged as customize_utility.rb, replacing any existing file.
    /// </summary>
    public async Task DownloadCustomizeUtility(string settingServiceUrl, Guid settingConfigurationId, string outputFolder)
    {
        var url = $"{settingServiceUrl}/api/v1/settings/draft/exportCustomizeUtility/{settingConfigurationId}";

        using var response = await HttpClientHolder.HttpClient.GetAsync(url);
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception("failed to get draft setting from " + url);
        }

        var filePath = Path.Combine(outputFolder, "customize_utility.rb");
        using var stream = await response.Content.ReadAsStreamAsync();
        using var tempStream = new FileStream(filePath, FileMode.Create);
        await stream.CopyToAsync(tempStream);
    }

    /// <summary>
    /// The revision filter is added only when given; the reply is read as a list of snippets.
    /// </summary>
    public async Task<IEnumerable<LogicSnippet>> GetMappingSettingLogicSnippets(string settingServiceUrl, Guid draftId, int? revision, string typeKey)
    {
        var url = $"{settingServiceUrl}/api/v1/settings/validation/draft/{draftId}/mappingSettingLogicSnippets?typeKey={typeKey}";
        if (revision != null)
        {
            url += $"&revision={revision}";
        }
        using var response = await HttpClientHolder.HttpClient.GetAsync(url);
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception("failed to get draft setting from " + url);
        }

        using var stream = await response.Content.ReadAsStreamAsync();
        return await Utf8Json.JsonSerializer.DeserializeAsync<IEnumerable<LogicSnippet>>(stream, StandardResolver.CamelCase);
    }

    /// <summary>
    /// Sends the file as one multipart part named "file", carrying its own file name and a generic
    /// binary content type.
    /// </summary>
    public async Task<ValidationConfiguration?> UploadCustomizeTable(string settingServiceUrl, string filePath, string name, string comment)
    {
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        var content = new MultipartFormDataContent();
        var fileContent = new StreamContent(stream);
        fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
        {
            Name = "file",
            FileName = Path.GetFileName(filePath)
        };
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-binary");

        content.Add(fileContent, "file");

        // Name and comment are escaped for the query string, and a null becomes an empty value.
        var url = $"{settingServiceUrl}/api/v1/settings/import/?name={Uri.EscapeDataString(name ?? string.Empty)}&comment={Uri.EscapeDataString(comment ?? string.Empty)}";
        using var response = await HttpClientHolder.HttpClient.PostAsync(url, content);
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception("failed to upload configuration file. " + url);
        }
        var json = await response.Content.ReadAsStringAsync();
        // Newtonsoft returns null when the body is the JSON literal null, so the result can be
        // null.
        return JsonConvert.DeserializeObject<ValidationConfiguration>(json);
    }
}
