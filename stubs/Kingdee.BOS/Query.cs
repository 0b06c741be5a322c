// Stand-in for the Kingdee BOS Cloud platform: the query info of a bill (Kingdee.BOS.Core.Metadata.QueryElement), and
// the layout's typed field and entity appearances (LayoutInfo.GetFieldAppearance / GetEntityAppearance; the appearance
// classes in Kingdee.BOS.Core.Metadata.FieldElement and .EntityElement), built from the metadata.
//
// A field's metadata may say "filter": false (not offered for filtering), "suffix": "A" (stored in the entity's split
// table of that suffix), "type": "flex" (a flex field). A field without a field name is not stored, so not queried.
// Compare groups, storage types and filter editors follow the list filter's (CommonFilter.cs): date "2" SqlDatetime
// datefield, decimal "1" SqlDecimal numberfield, base data "3" SqlVarchar basedatafield, check box and combo "4",
// else text "0" SqlNvarchar textfield.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>A field whose values are picked from a look-up form (the appearance of a base-data field).</summary>
    public interface ILookUpField
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    /// <summary>An entry below an entry row.</summary>
    public class SubEntryEntity : EntryEntity
    {
    }

    /// <summary>The appearance of an entity: its caption.</summary>
    public class EntityAppearance : Appearance
    {
        public LocaleValue Caption { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public partial class Field
    {
        /// <summary>The suffix of the entity's split table the field is stored in ("suffix" of its metadata); none for the entity's own table.</summary>
        public string Suffix => ObjectUtils.Object2String(Source?.Get("suffix"));

        /// <summary>The group of compare types the filter offers for the field.</summary>
        public string ConditionType
        {
            get
            {
                switch (this)
                {
                    case DateTimeField _: return "2";
                    case DecimalField _: return "1";
                    case BaseDataField _: return "3";
                    case CheckBoxField _:
                    case ComboField _: return "4";
                    default: return "0";
                }
            }
        }

        /// <summary>Offered for filtering unless its metadata says "filter": false.</summary>
        internal bool FilterVisible => ObjectUtils.Object2Bool(Source?.Get("filter"), true);

        internal SqlStorageType StorageType
        {
            get
            {
                switch (this)
                {
                    case DateTimeField _: return SqlStorageType.SqlDatetime;
                    case DecimalField _: return SqlStorageType.SqlDecimal;
                    case BaseDataField _:
                    case ComboField _: return SqlStorageType.SqlVarchar;
                    case CheckBoxField _: return SqlStorageType.SqlChar;
                    default: return SqlStorageType.SqlNvarchar;
                }
            }
        }

        /// <summary>The value editor of the filter grid for the field: {xtype[, lookUpFormId]}.</summary>
        internal JSONObject FilterEditor()
        {
            var editor = new JSONObject();
            switch (this)
            {
                case DateTimeField _:
                    editor.Put("xtype", "datefield");
                    break;
                case DecimalField _:
                    editor.Put("xtype", "numberfield");
                    break;
                case BaseDataField b:
                    editor.Put("xtype", "basedatafield");
                    editor.Put("lookUpFormId", b.LookUpObject?.FormId);
                    break;
                case CheckBoxField _:
                    editor.Put("xtype", "checkbox");
                    break;
                case ComboField _:
                    editor.Put("xtype", "combobox");
                    break;
                default:
                    editor.Put("xtype", "textfield");
                    break;
            }
            return editor;
        }
    }

    /// <summary>The appearance of a field: the field itself with its control's metadata.</summary>
    public class FieldAppearance : Appearance
    {
        public Field Field { get; set; }

        /// <summary>Offered for filtering unless the field's metadata says "filter": false.</summary>
        public bool IsFilterVisible() => Field.FilterVisible;

        /// <summary>The value editor of the filter grid for the field.</summary>
        public JSONObject CreateFilterEditorControl() => Field.FilterEditor();
    }

    /// <summary>The appearance of a proxy field.</summary>
    public class ProxyFieldAppearance : FieldAppearance
    {
    }

    /// <summary>The appearance of a base-data (or organisation) field.</summary>
    public class BaseDataFieldAppearance : FieldAppearance, ILookUpField
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    [Flags]
    public enum FieldVisibleType
    {
        None = 0,

        /// <summary>Offered by the filter.</summary>
        Filter = 1
    }

    /// <summary>The table an entity's fields are stored in.</summary>
    public class EntityTable
    {
        /// <summary>The entity's key.</summary>
        public string Key { get; set; }
    }

    /// <summary>A split table of an entity: key "ENTITY_SUFFIX", with the entity's own table.</summary>
    public class SplitEntityTable : EntityTable
    {
        public EntityTable EntityTable { get; set; }
    }

    /// <summary>A column of the query: Key is "ENTITYKEY.FIELDKEY".</summary>
    public class SelectField
    {
        public string Key { get; set; }

        public LocaleValue Caption { get; set; }

        public FieldVisibleType Visible { get; set; }

        public EntityTable EntityTable { get; set; }

        public SqlStorageType FieldType { get; set; }
    }

    /// <summary>The column of a base-data field, with the look-up form's property it shows.</summary>
    public class SelectLookUpField : SelectField
    {
        public BaseDataField LookUpField { get; set; }

        public string DispalyFieldName { get; set; }
    }

    /// <summary>The column of a flex field.</summary>
    public class SelectFlexField : SelectField
    {
    }

    /// <summary>The query of a bill: a select field per stored field of every entity, in the entities' order.</summary>
    public class QueryInfo
    {
        public QueryInfo(BusinessInfo businessInfo)
        {
            var tables = new Dictionary<string, EntityTable>(StringComparer.OrdinalIgnoreCase);
            foreach (Entity entity in businessInfo.Entrys)
            {
                var table = new EntityTable { Key = entity.Key };
                foreach (Field field in entity.Fields.Where(f => !string.IsNullOrEmpty(f.FieldName)))
                {
                    SelectField select;
                    if (field is BaseDataField baseData)
                    {
                        select = new SelectLookUpField { LookUpField = baseData, DispalyFieldName = baseData.SrcDisplayFieldName };
                    }
                    else if (string.Equals(ObjectUtils.Object2String(field.Source?.Get("type")), "flex", StringComparison.OrdinalIgnoreCase))
                    {
                        select = new SelectFlexField();
                    }
                    else
                    {
                        select = new SelectField();
                    }
                    select.Key = entity.Key + "." + field.Key;
                    select.Caption = field.Name;
                    select.Visible = field.FilterVisible ? FieldVisibleType.Filter : FieldVisibleType.None;
                    select.FieldType = field.StorageType;
                    select.EntityTable = table;
                    string suffix = field.Suffix;
                    if (!string.IsNullOrWhiteSpace(suffix))
                    {
                        string splitKey = entity.Key + "_" + suffix;
                        if (!tables.TryGetValue(splitKey, out EntityTable split))
                        {
                            split = new SplitEntityTable { Key = splitKey, EntityTable = table };
                            tables[splitKey] = split;
                        }
                        select.EntityTable = split;
                    }
                    SelectFields.Add(select);
                }
            }
        }

        public List<SelectField> SelectFields { get; } = new List<SelectField>();
    }
}

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public partial class LayoutInfo
    {
        /// <summary>The form's business info, read from the metadata of the form this layout belongs to.</summary>
        private BusinessInfo BusinessInfo => Kingdee.BOS.Web.MetadataStore.GetFormMetadata(FormAppearance?.Key)?.BusinessInfo;

        /// <summary>
        /// The appearance of that field, typed by the field: ProxyFieldAppearance, BaseDataFieldAppearance (an ILookUpField)
        /// or FieldAppearance; null when the layout has no such field.
        /// </summary>
        public FieldAppearance GetFieldAppearance(string key)
        {
            Appearance appearance = Appearances.FirstOrDefault(a => a.ControlType == "field" && string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
            Field field = appearance == null ? null : BusinessInfo?.GetField(key);
            if (field == null)
            {
                return null;
            }
            FieldAppearance typed = field is ProxyField ? new ProxyFieldAppearance() : field is BaseDataField ? new BaseDataFieldAppearance() : new FieldAppearance();
            typed.Key = appearance.Key;
            typed.ControlType = appearance.ControlType;
            typed.Name = appearance.Name;
            typed.Source = appearance.Source;
            typed.Field = field;
            return typed;
        }

        /// <summary>The appearance of that entity (its caption is the entity's name); null when the form has none.</summary>
        public EntityAppearance GetEntityAppearance(string key)
        {
            Entity entity = BusinessInfo?.GetEntity(key);
            return entity == null ? null : new EntityAppearance { Key = entity.Key, ControlType = "entity", Name = entity.Name, Caption = entity.Name, Source = entity.Source };
        }
    }
}
