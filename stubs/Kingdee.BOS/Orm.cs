// Stand-in for the Kingdee BOS Cloud platform: Kingdee.BOS.Orm, the property bag that holds every form's data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicProperty
    {
        public DynamicProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DynamicObjectType
    {
        private readonly List<DynamicProperty> _properties = new List<DynamicProperty>();

        public DynamicObjectType(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IList<DynamicProperty> Properties => _properties;

        public DynamicProperty RegisterProperty(string name)
        {
            var p = _properties.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                p = new DynamicProperty(name);
                _properties.Add(p);
            }
            return p;
        }
    }

    /// <summary>A property bag with its type; obj[0] is the primary key Id.</summary>
    public class DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DynamicObject(DynamicObjectType type)
        {
            DynamicObjectType = type ?? new DynamicObjectType("Object");
        }

        public DynamicObjectType DynamicObjectType { get; }

        public IEnumerable<string> PropertyNames => _values.Keys;

        public object this[string name]
        {
            get => _values.TryGetValue(name, out object v) ? v : null;
            set
            {
                // Any name becomes a property of the type the first time it is set, so the type
                // grows with use. The platform's object only holds the properties its type already
                // declares.
                DynamicObjectType.RegisterProperty(name);
                _values[name] = value;
            }
        }

        public object this[int index]
        {
            get => index == 0 ? this["Id"] : this[DynamicObjectType.Properties[index].Name];
            set
            {
                if (index == 0)
                {
                    this["Id"] = value;
                }
                else
                {
                    this[DynamicObjectType.Properties[index].Name] = value;
                }
            }
        }

        public bool Contains(string name) => _values.ContainsKey(name);

        public override string ToString() => Convert.ToString(this["Name"] ?? this["Id"]);
    }

    public class DynamicObjectCollection : List<DynamicObject>
    {
        public DynamicObjectCollection() { }

        public DynamicObjectCollection(IEnumerable<DynamicObject> items) : base(items) { }
    }

    public static class DynamicObjectUtils
    {
        public static bool Contains(DynamicObject obj, string name) => obj != null && obj.Contains(name);
    }
}
