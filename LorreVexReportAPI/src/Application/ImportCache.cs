/*
 * Holds the objects built during an import for both compared models, so later steps can find them
 * again by key. Components and elements are keyed by their EnfId and instances by AliasIndex, with
 * one dictionary per model side chosen through ModelSide. Component pairs are kept in three
 * lookups: by result ID and by the EnfId on each side. Cache calls store and overwrite on a
 * repeated key, Get calls read without changing state, and Pull calls remove the entry they
 * return, so a pulled object is handed out at most once.
 */
using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using LorreVex.Report.Domain.ComparableModel.InstanceAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;

namespace LorreVex.Report.API.Application;

public class ImportCache(VersionChecker _versionChecker)
{
    /// <summary>
    /// Picks which of the paired dictionaries a call reads or writes: First for the first model,
    /// Second for the second.
    /// </summary>
    public enum ModelSide
    {
        First,
        Second
    }

    // キャッシュ: Import時以外に設定されない。
    private Dictionary<string, Component> _firstComponents = new();
    private Dictionary<string, Component> _secondComponents = new();
    private Dictionary<string, Element> _firstElements = new();
    private Dictionary<string, Element> _secondElements = new();
    private Dictionary<int, Instance> _firstInstances = new();
    private Dictionary<int, Instance> _secondInstances = new();

    // Import で作成された ComponentPair のキャッシュ。
    // resultId や enfId から ComponentPair を取得できるようにする。
    private Dictionary<string, ComponentPair> _componentPairs1 = new();
    private Dictionary<string, ComponentPair> _componentPairs2 = new();
    private Dictionary<string, ComponentPair> _resultIdTocomponentPairs = new();


    /// <summary>
    /// Stores the component under its EnfId; a second component with the same EnfId on the same
    /// side replaces the first. A null EnfId makes the dictionary indexer throw
    /// ArgumentNullException.
    /// </summary>
    public void Cache(Component component, ModelSide side)
    {
        var components = side == ModelSide.First ? _firstComponents : _secondComponents;
        components[component.EnfId] = component;
    }

    public void Cache(Element element, ModelSide side)
    {
        var elements = side == ModelSide.First ? _firstElements : _secondElements;
        // The null-forgiving operator only silences the compiler; a null EnfId still throws
        // ArgumentNullException here.
        elements[element.EnfId!] = element;
    }

    public void Cache(Instance instance, ModelSide side)
    {
        var instances = side == ModelSide.First ? _firstInstances : _secondInstances;
        instances[instance.AliasIndex] = instance;
    }

    /// <summary>
    /// Registers one pair under up to three keys and skips each null key, so the pair can be found
    /// only by the keys that were given. A repeated key replaces the earlier pair.
    /// </summary>
    public void Cache(string resultId, string firstEnfId, string secondEnfId, ComponentPair componentPair)
    {
        if (resultId != null)
        {
            _resultIdTocomponentPairs[resultId] = componentPair;
        }
        if (firstEnfId != null)
        {
            _componentPairs1[firstEnfId] = componentPair;
        }

        if (secondEnfId != null)
        {
            _componentPairs2[secondEnfId] = componentPair;
        }
    }

    /// <summary>
    /// A null enfId makes TryGetValue throw ArgumentNullException; a key that is simply absent
    /// returns null.
    /// </summary>
    public Component? GetComponent(string enfId, ModelSide side)
    {
        var components = side == ModelSide.First ? _firstComponents : _secondComponents;
        return components.TryGetValue(enfId, out var component) ? component : null;
    }

    public Element? GetElement(string enfId, ModelSide side)
    {
        var elements = side == ModelSide.First ? _firstElements : _secondElements;
        return elements.TryGetValue(enfId, out var element) ? element : null;
    }

    public Instance? GetInstance(int aliasIndex, ModelSide side)
    {
        var instances = side == ModelSide.First ? _firstInstances : _secondInstances;
        return instances.TryGetValue(aliasIndex, out var instance) ? instance : null;
    }

    /// <summary>
    /// Looks up by result ID first; the first-side EnfId fallback is tried only when
    /// _versionChecker.IsLessThan("1.6.0") is true. So with an unknown resultId but a known
    /// firstEnfId, the cached pair comes back under that check and an exception is thrown
    /// otherwise. Despite the nullable return type, a miss throws instead of returning null.
    /// </summary>
    public ComponentPair? GetComponentPair(string resultId, string firstEnfId)
    {
        if (resultId != null && _resultIdTocomponentPairs.TryGetValue(resultId, out var componentPair))
        {
            return componentPair;
        }
        if (_versionChecker.IsLessThan("1.6.0") && firstEnfId != null && _componentPairs1.TryGetValue(firstEnfId, out componentPair))
        {
            return componentPair;
        }
        throw new Exception($"ComponentPair is not found by {resultId} or {firstEnfId}.");
    }

    /// <summary>
    /// Unlike GetComponentPair, a miss returns null and no version check applies.
    /// </summary>
    public ComponentPair? GetComponentPairByFirstEnfId(string firstEnfId)
    {
        return _componentPairs1.TryGetValue(firstEnfId, out var pair) ? pair : null;
    }

    public ComponentPair? GetComponentPairBySecondEnfId(string secondEnfId)
    {
        return _componentPairs2.TryGetValue(secondEnfId, out var pair) ? pair : null;
    }

    #region Pull Methods
    /// <summary>
    /// Removing the entry means a second pull with the same EnfId returns null; a null EnfId
    /// returns null instead of throwing.
    /// </summary>
    public Component? PullComponent(string enfId, ModelSide side)
    {
        var components = side == ModelSide.First ? _firstComponents : _secondComponents;
        if (enfId != null && components.Remove(enfId, out var component))
        {
            return component;
        }
        return null;
    }

    public Element? PullElement(string enfId, ModelSide side)
    {
        var elements = side == ModelSide.First ? _firstElements : _secondElements;
        if (enfId != null && elements.Remove(enfId, out var element))
        {
            return element;
        }
        return null;
    }

    /// <summary>
    /// A null alias index returns null before any dictionary is touched.
    /// </summary>
    public Instance? PullInstance(int? aliasIndex, ModelSide side)
    {
        if (aliasIndex == null)
        {
            return null;
        }

        var instances = side == ModelSide.First ? _firstInstances : _secondInstances;
        if (instances.Remove(aliasIndex.Value, out var instance))
        {
            return instance;
        }
        return null;
    }

    #endregion
}
