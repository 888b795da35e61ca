namespace LorreVex.Setting.API.DTO;

/// <summary>
/// A draft as the API shows it; State is the state's name.
/// </summary>
public class Draft
{
    public Guid Id { get; set; }
    public Guid MasterId { get; set; }
    public int BaseVersion { get; set; }
    public int Revision { get; set; }
    public int CurrentSequence { get; set; }
    public string State { get; set; }

    public Draft()
    {
    }

    public Draft(Domain.DraftAggregate.Draft draft)
    {
        Id = draft.Id;
        MasterId = draft.MasterId;
        BaseVersion = draft.BaseVersion;
        Revision = draft.Revision;
        CurrentSequence = draft.CurrentSequence;
        State = draft.State.Name;
    }
}

/// <summary>
/// Result of fixing a draft: the draft opened on the new version, or the requested draft when the
/// fix conflicted (Success false).
/// </summary>
public class SaveDraftResult
{
    public Draft Draft { get; set; }
    public bool Success { get; set; }
}

/// <summary>
/// One revision of each of the drafts a configuration export depends on.
/// </summary>
public class DraftRevisionSet
{
    public DraftRevision Validation { get; set; }
    public DraftRevision ExtractionForFirstModel { get; set; }
    public DraftRevision ExtractionForSecondModel { get; set; }
    public DraftRevision CustomizeUtility { get; set; }
}

public class DraftRevision
{
    public Guid DraftId { get; set; }
    public int Revision { get; set; }

    public DraftRevision()
    {
    }

    public DraftRevision(Guid draftId, int revision)
    {
        DraftId = draftId;
        Revision = revision;
    }
}
