/*
 * Tests of the read-only logic catalogue endpoints. The answers are read into the private classes
 * Logic and LogicParameter, which hold only the fields the tests assert.
 */
using System.Net;
using System.Net.Http.Json;

namespace LorreVex.Setting.Tests;

[Collection(SettingServiceCollection.Name)]
public class LogicCatalogueTests(SettingServiceFixture service)
{
    private readonly HttpClient _client = service.CreateClient();

    [Fact]
    public async Task LogicsOfACategoryAreTheSeededOnes()
    {
        // GetFromJsonAsync matches the answer's camelCase names to these properties without regard
        // to case.
        var logics = await _client.GetFromJsonAsync<List<Logic>>("api/v1/logics/Score");

        Assert.NotEmpty(logics);
        Assert.All(logics, x => Assert.Equal("Score", x.Category));
        Assert.Contains(logics, x => x.FunctionName == "score_ratio" && x.TargetType == "Real" && x.IsDefault
            && x.Parameters.Single().ParameterName == "tolerance");
    }

    [Fact]
    public async Task UnknownCategoryIsRefusedWithTheValidNames()
    {
        var response = await _client.GetAsync("api/v1/logics/Scores");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // An unknown category is answered with a message that lists the valid category names in
        // this order.
        Assert.Contains("'ExtractElements', 'ExtractProperty', 'Score', 'Compare', 'Sort'", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SimpleGroupingLogicsAreTheSeededOnes()
    {
        var logics = await _client.GetFromJsonAsync<List<Logic>>("api/v1/simpleGroupingLogics");

        // Exactly two simple grouping logics are expected, String first and Real second. Only the
        // Real one has its Tolerance and Descending parameters checked.
        Assert.Equal(new[] { "String", "Real" }, logics.Select(x => x.TargetType));
        Assert.Equal(new[] { "Tolerance", "Descending" }, logics[1].Parameters.Select(x => x.DisplayName));
    }

    private class Logic
    {
        public string Category { get; set; }
        public string TargetType { get; set; }
        public string FunctionName { get; set; }
        public bool IsDefault { get; set; }
        public List<LogicParameter> Parameters { get; set; }
    }

    private class LogicParameter
    {
        public string DisplayName { get; set; }
        public string ParameterName { get; set; }
    }
}
