/*
 * Integration tests of a validation draft's life through the setting API: opening it on a master,
 * reading it back, adding revisions, fixing it into the next version, and building a
 * configuration's revision set. Every test imports its own sample configuration first, so it works
 * on fresh ids even though all tests share one service and database. OpenDraft fails the test
 * unless the answer is 200. Edit and Fix leave the status unchecked, so a refused call shows up
 * only in the assertions that follow.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace LorreVex.Setting.Tests;

[Collection(SettingServiceCollection.Name)]
public class DraftTests(SettingServiceFixture service)
{
    private const string Settings = "api/v1/settings";
    private readonly HttpClient _client = service.CreateClient();

    private async Task<JsonNode> OpenDraft(string masterId)
    {
        var (status, draft) = await _client.Send(HttpMethod.Post, $"{Settings}/validation/draft", new { id = masterId });
        Assert.Equal(HttpStatusCode.OK, status);
        return draft;
    }

    /// <summary>
    /// Sets the weight of Pipe.Name in the draft, always with mandatory and enabled set to true.
    /// The id node is cast to string so the request body carries the bare id.
    /// </summary>
    private Task Edit(JsonNode draftId, decimal weight)
        => _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/mappingSettings",
            new { draftId = (string)draftId, typeKey = "Pipe", propertyKey = "Name", weight, mandatory = true, isEnabled = true });

    /// <summary>
    /// The outcome is read from the body's success flag, not from the status, because a refused fix
    /// is expected to come back with success false.
    /// </summary>
    private Task<(HttpStatusCode Status, JsonNode Body)> Fix(JsonNode draftId)
        => _client.Send(HttpMethod.Put, $"{Settings}/draft/fix", new { draftId = (string)draftId });

    [Fact]
    public async Task ADraftOpensOnTheMastersCurrentVersionAndAnUnknownMasterIsNotFound()
    {
        var configuration = await _client.ImportSample();

        var draft = await OpenDraft((string)configuration["validationSettingId"]);

        // The draft opens on base version 1 at revision 0. Sequence 1 is the draft's creation
        // event, which undo never goes below.
        Assert.Equal((1, 0, 1), ((int)draft["baseVersion"], (int)draft["revision"], (int)draft["currentSequence"]));
        var (status, _) = await _client.Send(HttpMethod.Post, $"{Settings}/validation/draft", new { id = Guid.NewGuid() });
        Assert.Equal(HttpStatusCode.NotFound, status);
    }

    [Fact]
    public async Task ADraftIsReadBackWithItsStateAndAnUnknownOneIsNotFound()
    {
        var draftId = (await _client.ImportSample())["validationSettingDraft"]["id"];
        await Edit(draftId, 3);

        var draft = await _client.Get($"{Settings}/draft/{draftId}");

        // The sequence is 3 because the creation event is 1 and the first edit adds two events:
        // the setting change and the draft's move to OnEdit.
        Assert.Equal(("OnEdit", 3), ((string)draft["state"], (int)draft["currentSequence"]));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"{Settings}/draft/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task ARevisionIsAddedOnlyAfterAnEdit()
    {
        var draftId = (await _client.ImportSample())["validationSettingDraft"]["id"];
        await Edit(draftId, 3);

        var added = (await _client.Send(HttpMethod.Put, $"{Settings}/draft/{draftId}/revision", new { })).Body;
        // No edit lies between the two calls, so the second call answers revision 1 again instead
        // of adding revision 2.
        var again = (await _client.Send(HttpMethod.Put, $"{Settings}/draft/{draftId}/revision", new { })).Body;

        Assert.Equal((1, "RevisionInitialState"), ((int)added["revision"], (string)added["state"]));
        Assert.Equal(1, (int)again["revision"]);
    }

    [Fact]
    public async Task FixingMakesTheNextVersionAndOpensADraftOnIt()
    {
        var configuration = await _client.ImportSample();
        var masterId = (string)configuration["validationSettingId"];
        var draftId = configuration["validationSettingDraft"]["id"];
        await Edit(draftId, 4);

        var (_, result) = await Fix(draftId);

        Assert.True((bool)result["success"]);
        Assert.Equal((2, "DraftInitialState"), ((int)result["draft"]["baseVersion"], (string)result["draft"]["state"]));
        var version = await _client.Get($"{Settings}/validation/{masterId}/versions/2");
        // Version 2 carries the fixed draft's own id. The check for version 3 shows that one fix
        // makes exactly one version.
        Assert.Equal(((string)draftId, "Fixed"), ((string)version["id"], (string)version["state"]));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"{Settings}/validation/{masterId}/versions/3")).StatusCode);
    }

    [Fact]
    public async Task FixingADraftOfAnOutdatedVersionConflictsAndLeavesTheDraftAsItWas()
    {
        var configuration = await _client.ImportSample();
        var first = configuration["validationSettingDraft"]["id"];
        var second = (await OpenDraft((string)configuration["validationSettingId"]))["id"];
        await Edit(first, 4);
        await Edit(second, 5);
        // Both drafts were opened on version 1. Fixing the first makes version 2, so the second
        // now rests on an outdated version.
        await Fix(first);

        var (_, result) = await Fix(second);
        var (_, again) = await Fix(first);

        Assert.False((bool)result["success"]);
        Assert.Equal("OnEdit", (string)(await _client.Get($"{Settings}/draft/{second}"))["state"]);
        // Fixing the first draft again, after it is already fixed, is refused as well.
        Assert.False((bool)again["success"]);
    }

    [Fact]
    public async Task TheRevisionSetTakesTheCurrentVersionsWhereNoDraftIsGiven()
    {
        var configuration = await _client.ImportSample();
        var draftId = configuration["validationSettingDraft"]["id"];
        var masterId = (string)configuration["validationSettingId"];
        var versionOne = await _client.Get($"{Settings}/validation/{masterId}/versions/1");

        // Without a draft id, the validation entry is version 1 with revision 1. With a draft id,
        // the given draft id and revision are echoed back.
        var current = await _client.Get($"{Settings}/configurations/{configuration["id"]}/revision");
        var given = await _client.Get($"{Settings}/configurations/{configuration["id"]}/revision?validationSettingDraftId={draftId}&validationSettingDraftRevision=3");

        Assert.Equal(((string)versionOne["id"], 1), ((string)current["validation"]["draftId"], (int)current["validation"]["revision"]));
        // The customize utility also gets an entry, although no draft of it was named.
        Assert.NotNull((string)current["customizeUtility"]["draftId"]);
        Assert.Equal(((string)draftId, 3), ((string)given["validation"]["draftId"], (int)given["validation"]["revision"]));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"{Settings}/configurations/{Guid.NewGuid()}/revision")).StatusCode);
    }
}
