/*
 * Integration tests of undo and redo on a draft's event history. Edits write numbered events. Undo
 * and redo take the draft id and an event sequence, and answer the new current sequence, the
 * events walked and the draft. The undoable and redoable lists and the current event can also be
 * read separately. DraftWithTwoEdits gives most tests the same history: creation at 1, the first
 * edit at 2 and 3, and the second edit at 4.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace LorreVex.Setting.Tests;

[Collection(SettingServiceCollection.Name)]
public class UndoRedoTests(SettingServiceFixture service)
{
    private const string Settings = "api/v1/settings";
    private readonly HttpClient _client = service.CreateClient();

    /// <summary>
    /// A draft of the sample with the weight of Pipe.Name set to 3 (events 2 and 3, the draft's
    /// state change) and then to 4 (event 4).
    /// </summary>
    private async Task<string> DraftWithTwoEdits()
    {
        var draftId = (string)(await _client.ImportSample())["validationSettingDraft"]["id"];
        await SetWeight(draftId, 3);
        await SetWeight(draftId, 4);
        return draftId;
    }

    private Task SetWeight(string draftId, decimal weight)
        => _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/mappingSettings",
            new { draftId, typeKey = "Pipe", propertyKey = "Name", weight, mandatory = true, isEnabled = true });

    /// <summary>
    /// Reads back the weight of Pipe.Name, the setting that SetWeight changes.
    /// </summary>
    private async Task<decimal> Weight(string draftId)
        => (decimal)(await _client.Get($"{Settings}/validation/draft/{draftId}/mappingSettings?typeKey=Pipe&propertyKey=Name"))["weight"];

    private async Task<JsonNode> Walk(string direction, string draftId, int sequence)
    {
        // Fails the test unless the walk is answered with 200.
        var (status, result) = await _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/{direction}", new { draftId, sequence });
        Assert.Equal(HttpStatusCode.OK, status);
        return result;
    }

    private async Task<int[]> Sequences(string url)
        => (await _client.Get(url)).AsArray().Select(x => (int)x["sequence"]).ToArray();

    [Fact]
    public async Task TheCurrentEventIsTheNewestEdit()
    {
        var draftId = await DraftWithTwoEdits();

        var current = await _client.Get($"{Settings}/events/{draftId}/currentEvent");

        // The newest event, 4, is the second weight edit on Name.
        Assert.Equal((4, 3, "Name"), ((int)current["sequence"], (int)current["category"], (string)current["property"]));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"{Settings}/events/{Guid.NewGuid()}/currentEvent")).StatusCode);
    }

    [Fact]
    public async Task UndoGoesBackAStepAndRedoForwardAgain()
    {
        var draftId = await DraftWithTwoEdits();

        var undone = await Walk("undo", draftId, 4);
        Assert.Equal((3, 3m), ((int)undone["sequence"], await Weight(draftId)));
        // Undoable events are listed newest first. Redoable ones, as a later test shows, are
        // listed oldest first.
        Assert.Equal(new[] { 3, 2 }, await Sequences($"{Settings}/events/{draftId}/undoable"));
        Assert.Equal(new[] { 4 }, await Sequences($"{Settings}/events/{draftId}/redoable"));

        var redone = await Walk("redo", draftId, 4);
        Assert.Equal((4, 4m), ((int)redone["sequence"], await Weight(draftId)));
        Assert.Empty(await Sequences($"{Settings}/events/{draftId}/redoable"));

        await Walk("undo", draftId, 4);
        // After undoing 4, a redo named with 3 still reaches 4 and weight 4.
        Assert.Equal((4, 4m), ((int)(await Walk("redo", draftId, 3))["sequence"], await Weight(draftId)));
    }

    [Fact]
    public async Task UndoTakesTheValueFromBeforeTheEditNotFromAnotherDraftOfTheSameVersion()
    {
        var draft = (await _client.ImportSample())["validationSettingDraft"];
        var (_, other) = await _client.Send(HttpMethod.Post, $"{Settings}/validation/draft", new { id = (string)draft["masterId"] });
        // The other draft of version 1 edits the same setting first. Undo on this draft must
        // restore the imported 2, not the 5 written in the other draft.
        await SetWeight((string)other["id"], 5);
        await SetWeight((string)draft["id"], 3);

        await Walk("undo", (string)draft["id"], 2);

        Assert.Equal(2m, await Weight((string)draft["id"]));
    }

    [Fact]
    public async Task UndoNeverUndoesTheDraftsCreationAndAnUnknownDraftIsRefused()
    {
        var draftId = await DraftWithTwoEdits();

        // Undo to sequence 0 walks back 4, 3 and 2 and stops at 1, the creation event, restoring
        // the imported weight 2 and DraftInitialState.
        var undone = await Walk("undo", draftId, 0);

        Assert.Equal(new[] { 4, 3, 2 }, undone["events"].AsArray().Select(x => (int)x["sequence"]));
        Assert.Equal((1, "DraftInitialState"), ((int)undone["sequence"], (string)undone["draft"]["state"]));
        Assert.Equal(2m, await Weight(draftId));
        var (status, _) = await _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/undo", new { draftId = Guid.NewGuid(), sequence = 1 });
        // An unknown draft only needs a non-200 answer; the exact status is not pinned.
        Assert.NotEqual(HttpStatusCode.OK, status);
    }

    [Fact]
    public async Task RedoStopsBeforeTheNextStepAndANewEditDropsWhatWasUndone()
    {
        var draftId = await DraftWithTwoEdits();
        await Walk("undo", draftId, 2);

        // From sequence 1, a redo to 2 also takes 3, the state change of the same edit, and stops
        // before 4, bringing the draft back to OnEdit.
        var redone = await Walk("redo", draftId, 2);
        Assert.Equal((3, 3m, "OnEdit"), ((int)redone["sequence"], await Weight(draftId), (string)redone["draft"]["state"]));

        // A new edit after an undo empties the redo list. The edit gets sequence 5, so 4 is gone
        // from the history and undoing 5 lands on 3.
        await SetWeight(draftId, 5);
        Assert.Empty(await Sequences($"{Settings}/events/{draftId}/redoable"));
        Assert.Equal(new[] { 5, 3, 2 }, await Sequences($"{Settings}/events/{draftId}/undoable"));
        Assert.Equal(3, (int)(await Walk("undo", draftId, 5))["sequence"]);
        Assert.Equal(3m, await Weight(draftId));
    }

    [Fact]
    public async Task RedoToAnEventInTheMiddleOfTheRedoableListStopsThere()
    {
        var draftId = await DraftWithTwoEdits();
        await SetWeight(draftId, 5);
        await Walk("undo", draftId, 2);
        // Three edits make events 2 to 5. After undoing back to 2, all four are redoable, oldest
        // first.
        Assert.Equal(new[] { 2, 3, 4, 5 }, await Sequences($"{Settings}/events/{draftId}/redoable"));

        var redone = await Walk("redo", draftId, 4);

        Assert.Equal((4, 4m), ((int)redone["sequence"], await Weight(draftId)));
        Assert.Equal(new[] { 2, 3, 4 }, redone["events"].AsArray().Select(x => (int)x["sequence"]));
        // The redo walks 2, 3 and 4 and leaves 5 redoable.
        Assert.Equal(new[] { 5 }, await Sequences($"{Settings}/events/{draftId}/redoable"));
    }

    [Fact]
    public async Task UndoingAGroupingSwitchTurnsItTheOtherWay()
    {
        var draftId = (string)(await _client.ImportSample())["validationSettingDraft"]["id"];
        await _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/groupingSettings", new { draftId, typeKey = "Pipe", propertyKey = "Diameter", isEnabled = false });
        await _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/groupingSettings", new { draftId, typeKey = "Pipe", propertyKey = "Name", isEnabled = true });
        var grouping = $"{Settings}/validation/draft/{draftId}/groupingSettings?typeKey=Pipe&propertyKey=";

        // One undo to 2 reverses both switches, each returning to the state it had before its
        // edit.
        await Walk("undo", draftId, 2);

        Assert.True((bool)(await _client.Get(grouping + "Diameter"))["isEnabled"]);
        Assert.False((bool)(await _client.Get(grouping + "Name"))["isEnabled"]);
    }
}
