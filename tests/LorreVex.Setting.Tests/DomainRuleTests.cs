/*
 * Unit tests of Setting domain rules that use no service. They cover the ordering of events when a
 * mapping setting is created on a draft, the snapshot round trip of a mapping setting,
 * case-sensitive enumeration lookup, and when a draft accepts revisions, fixing and edits. Each
 * test builds its own Draft and ElementType directly.
 */
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Share.Domain;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.Tests;

public class DomainRuleTests
{
    [Fact]
    public void AnEditRaisesTheSettingEventThenTheDraftsStateChangeInSequence()
    {
        var draft = new Draft(Guid.NewGuid(), 1);
        var property = new ElementType("Pipe", "Pipe", "PIPE", true).AddProperty("Name", "Name", ValueType.String, "Attribute", "NAME", true);

        var setting = MappingSetting.CreateNewOnImport(draft, "Pipe", property, new MappingWeight(2m), true, true, new RawSnippetLogicSettingData("score(a)"));

        // Creating the setting raises exactly one event on the setting itself.
        var created = Assert.IsType<MappingSettingCreated>(Assert.Single(setting.DomainEvents));
        // The setting's event has sequence 2 and the draft's two events have 1 and 3, so one
        // counter orders the events of both objects.
        Assert.Equal((2, "Pipe", "Name"), (created.Sequence, created.ElementType, created.Property));
        Assert.Equal(new[] { 1, 3 }, draft.DomainEvents.Cast<IConfigurationDomainEvent>().Select(x => x.Sequence));
        Assert.Equal(DraftState.OnEdit, draft.State);
    }

    [Fact]
    public void ASnapshotRebuildsTheSettingItWasTakenFrom()
    {
        var draft = new Draft(Guid.NewGuid(), 0);
        var property = new ElementType("Pipe", "Pipe", "PIPE", true).AddProperty("Length", "Length", ValueType.Real, "Geometry", "LENGTH", true);
        var setting = MappingSetting.CreateNewOnImport(draft, "Pipe", property, new MappingWeight(0.5m), false, true, new RawSnippetLogicSettingData("score(a)"));

        // The snapshot is serialized to JSON and rebuilt under the draft's id.
        var json = setting.MakeSnapshot().Serialize();
        var rebuilt = MappingSetting.FromSnapshot(draft.Id, MappingSetting.Snapshot.Deserialize(json));

        Assert.Equal((0.5m, false, true), (rebuilt.Weight.Value, rebuilt.Mandatory, rebuilt.IsEnabled));
        // The logic's target type Real comes from the Length property's value type.
        Assert.Equal((LogicSettingMode.RawSnippet, "score(a)", ValueType.Real), (rebuilt.Logic.Mode, rebuilt.Logic.RawSnippet, rebuilt.Logic.TargetType));
        // Reserializing the rebuilt setting gives identical JSON, so the round trip loses no
        // field.
        Assert.Equal(json, rebuilt.MakeSnapshot().Serialize());
    }

    [Fact]
    public void AnEnumerationIsFoundByItsExactNameOnly()
    {
        Assert.Same(ValueType.Real, Enumeration.FromDisplayName<ValueType>("Real"));
        // Lookup is case-sensitive: "real" throws instead of matching Real.
        Assert.Throws<InvalidOperationException>(() => Enumeration.FromDisplayName<ValueType>("real"));
    }

    [Fact]
    public void ADraftGetsNoRevisionWithoutAnEditAndIsFixedOnce()
    {
        var draft = new Draft(Guid.NewGuid(), 1);
        // A fresh draft with no edit refuses both a new revision and fixing.
        Assert.False(draft.TryAddNewRevision());
        Assert.False(draft.TryFix());

        // A no-op edit action is enough to allow the fix.
        draft.TryEdit(draft.Id, () => { });

        Assert.True(draft.TryFix());
        Assert.Equal((1, DraftState.Fixed), (draft.Revision, draft.State));
        // Fixing an already fixed draft still reports true, but editing it afterwards throws.
        Assert.True(draft.TryFix());
        Assert.Throws<SettingDomainException>(() => draft.TryEdit(draft.Id, () => { }));
    }
}
