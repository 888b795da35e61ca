/*
 * Models an element type and the properties its elements carry. ElementType owns the list of
 * Property objects: AddProperty builds each one and appends it, and HasProperty and FindProperty
 * look them up by key. Outside code sees the list only as a read-only collection, so new
 * properties go through AddProperty, which assigns their Index.
 */
using LorreVex.Share.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreVex.Setting.Domain.ElementTypeAggregate
{
    /// <summary>
    /// A registered type of CAD element and the properties its elements carry.
    /// </summary>
    public class ElementType : Entity, IAggregateRoot
    {
        public ElementTypeKey Key { get; private set; }
        public string Name { get; private set; }
        public string ResourceId { get; private set; }
        public bool IsSupported { get; private set; }

        /// <summary>
        /// Backing list that AddProperty appends to; its count supplies each new property's Index.
        /// </summary>
        private readonly List<Property> _properties = new List<Property>();
        public IReadOnlyCollection<Property> Properties => _properties;

        protected ElementType() { }
        public ElementType(string key, string name, string resourceId, bool isSupported)
        {
            Id = Guid.NewGuid();
            // ElementTypeKey throws ArgumentNullException on a null key, so a type cannot be built
            // without one.
            Key = new ElementTypeKey(key);
            Name = name;
            ResourceId = resourceId;
            IsSupported = isSupported;
        }

        /// <summary>
        /// Properties keep the order they were added in.
        /// </summary>
        public Property AddProperty(string key, string name, ValueType valueType, string category, string resourceId, bool isSupported)
        {
            // Index is the count before adding, so the first property gets 0, the second 1, and so
            // on; repeated keys are not rejected here.
            var property = new Property(key, name, valueType, category, resourceId, isSupported, _properties.Count);
            _properties.Add(property);
            return property;
        }

        /// <summary>
        /// Keys match by string ==, so matching is exact and case-sensitive.
        /// </summary>
        public bool HasProperty(string key) => _properties.Any(x => x.Key == key);

        /// <summary>
        /// Throws when the type has no property with the key.
        /// </summary>
        public Property FindProperty(string key)
        {
            // With a repeated key, the earliest-added property wins; the message names both keys,
            // e.g. "Unknown property (Wall.Height)".
            return _properties.FirstOrDefault(x => x.Key == key)
                ?? throw new Exceptions.SettingDomainException($"Unknown property ({Key.Value}.{key})");
        }
    }

    /// <summary>
    /// One property of an element type; Category groups properties for comparison filters.
    /// </summary>
    public class Property
    {
        public string Key { get; private set; }
        public string Name { get; private set; }
        public ValueType ValueType { get; private set; }
        public string Category { get; private set; }
        public string ResourceId { get; private set; }
        public bool IsSupported { get; private set; }
        /// <summary>
        /// Position in the owning type's list, set by AddProperty from the list count.
        /// </summary>
        public int Index { get; private set; }

        protected Property() { }
        public Property(string key, string name, ValueType valueType, string category, string resourceId, bool isSupported, int index)
        {
            Key = key;
            Name = name;
            ValueType = valueType;
            Category = category;
            ResourceId = resourceId;
            IsSupported = isSupported;
            Index = index;
        }
    }
}
