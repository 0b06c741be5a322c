// Stand-in for the Kingdee BOS Cloud platform: form metadata (Kingdee.BOS.Core.Metadata and its element namespaces),
// built from the metadata JSON files by MetadataStore.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public enum OperationStatus
    {
        ADDNEW,
        EDIT,
        VIEW
    }

    public class TreeNode
    {
        public string id { get; set; }

        public string text { get; set; }

        public string parentid { get; set; }

        public List<TreeNode> children { get; set; } = new List<TreeNode>();
    }

    public partial class Element
    {
        public string Key { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        /// <summary>The metadata JSON this element was read from.</summary>
        public JSONObject Source { get; set; } = new JSONObject();
    }

    public class LookUpObject
    {
        public string FormId { get; set; }
    }

    public class RefPropertyElement
    {
        public string Key { get; set; }
    }

    public class SelectorItemInfo
    {
        public SelectorItemInfo(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public static List<SelectorItemInfo> CreateItems(string keys) => keys.Split(',').Select(k => new SelectorItemInfo(k.Trim())).ToList();
    }

    public partial class BusinessInfo
    {
        public List<Entity> Entrys { get; } = new List<Entity>();

        internal Form Form { get; set; }

        public Form GetForm() => Form;

        public Entity GetEntity(string key) => Entrys.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

        public List<Field> GetFieldList() => Entrys.SelectMany(e => e.Fields).ToList();

        public Field GetField(string key) => GetFieldList().FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));

        public Element GetElement(string key) => (Element)GetField(key) ?? GetEntity(key);

        /// <summary>The same form with only the named head fields (and the primary key).</summary>
        public BusinessInfo GetSubBusinessInfo(List<string> fieldKeys)
        {
            var head = Entrys[0];
            var sub = new BusinessInfo { Form = Form };
            var subHead = new HeadEntity { Key = head.Key, Name = head.Name };
            subHead.Fields.AddRange(head.Fields.Where(f => fieldKeys.Any(k => string.Equals(k, f.Key, StringComparison.OrdinalIgnoreCase))));
            sub.Entrys.Add(subHead);
            return sub;
        }

        /// <summary>The data type of the form: its head properties, an entry collection per entry.</summary>
        public DynamicObjectType GetDynamicObjectType()
        {
            var type = new DynamicObjectType(Form?.Id);
            type.RegisterProperty("Id");
            foreach (var entity in Entrys)
            {
                if (entity is HeadEntity)
                {
                    entity.Fields.ForEach(f => type.RegisterProperty(f.PropertyName));
                }
                else
                {
                    type.RegisterProperty(entity.EntryName);
                }
            }
            return type;
        }
    }

    public partial class FormMetadata
    {
        public string Id { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public LayoutInfo LayoutInfo { get; set; }

        public LayoutInfo GetLayoutInfo() => LayoutInfo;
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public enum DockingStyle
    {
        None,
        Fill
    }

    public class FormOperation
    {
        public const long Operation_Save = 1;
        public const long Operation_Close = 100;

        public long OperationId { get; set; }

        /// <summary>The operation's code.</summary>
        public string Operation { get; set; }

        public string Name { get; set; }

        public LocaleValue OperationName { get; set; }
    }

    public partial class Form : Element
    {
        public string Id { get => Key; set => Key = value; }

        public List<string> PlugIns { get; } = new List<string>();

        public List<string> ListPlugIns { get; } = new List<string>();

        public List<FormOperation> FormOperations { get; set; } = new List<FormOperation>();
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public enum EntityType
    {
        Entity = 0
    }

    public partial class Entity : Element
    {
        public List<Field> Fields { get; } = new List<Field>();

        public EntityType EntityType { get; set; } = EntityType.Entity;

        /// <summary>The entry's property on the data object: its key without the leading F unless the metadata names another.</summary>
        public string EntryName { get; set; }
    }

    public class HeadEntity : Entity
    {
    }

    public class SubHeadEntity : Entity
    {
    }

    public class EntryEntity : Entity
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public partial class Field : Element
    {
        /// <summary>The property that holds the value on its entity's data object.</summary>
        public string PropertyName { get; set; }

        public string FieldName { get; set; }

        public Entity Entity { get; set; }

        public string EntityKey => Entity?.Key;
    }

    public class TextField : Field { }

    public class MultiLangTextField : Field { }

    public class CheckBoxField : Field { }

    public class ComboField : Field { }

    public class DecimalField : Field { }

    public class DateTimeField : Field { }

    public class ImageField : Field { }

    public class ProxyField : Field { }

    public class BaseDataField : Field
    {
        public LookUpObject LookUpObject { get; set; }

        public List<RefPropertyElement> RefPropertyKeys { get; set; } = new List<RefPropertyElement>();

        public string SrcDisplayFieldName { get; set; }

        public string SrcFindFieldName { get; set; }
    }

    public class OrgField : BaseDataField { }
}

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public partial class Appearance : Element
    {
        /// <summary>tree, tab, panel, filtergrid, label, field, barItem …</summary>
        public string ControlType { get; set; }
    }

    public class MenuAppearance
    {
        public List<Appearance> BarItems { get; } = new List<Appearance>();
    }

    public partial class FormAppearance : Appearance
    {
        public MenuAppearance Menu { get; set; } = new MenuAppearance();
    }

    public partial class LayoutInfo
    {
        public FormAppearance FormAppearance { get; set; } = new FormAppearance();

        public List<Appearance> Appearances { get; } = new List<Appearance>();

        public FormAppearance GetFormAppearance() => FormAppearance;

        public Appearance GetAppearance(string key) => Appearances.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
    }
}
