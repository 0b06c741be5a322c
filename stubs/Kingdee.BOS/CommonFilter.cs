// Stand-in for the Kingdee BOS Cloud platform: the common filter (Kingdee.BOS.Core.CommonFilter, the filter models of
// Kingdee.BOS.Model.CommonFilter / .ListFilter, CommonFilterServiceHelper): the compare types and logics of the filter
// grid, the filter fields of a bill, and the grid's rows written as the host's SQL.
//
// The filter grid's rows, as FilterObject.Setting takes them and GetFilterRows gives them back, are a JSON array of
//   {"Left": "(", "FieldName": "FBillNo", "Compare": "67", "Value": "SO1", "Right": ")", "Logic": "0"}
// Left / Right: the row's brackets ("", "(", "((" …; ")" …). FieldName: the filter field (FilterField.FieldName).
// Compare: the compare type's Id. Value: the text typed in; IN / NOT IN take a list separated by commas. Logic: how
// the row joins the NEXT row, the logic's Id ("0" AND, "1" OR); AND when missing, the last row's is not used. A row without FieldName is an empty grid row and is
// left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS
{
    /// <summary>The storage type of a column.</summary>
    public enum SqlStorageType
    {
        SqlVarchar,
        SqlNvarchar,
        SqlChar,
        SqlDecimal,
        SqlDatetime
    }
}

namespace Kingdee.BOS.Core.CommonFilter
{
    public static class CommonFilterConst
    {
        /// <summary>The filter grid control of the filter forms.</summary>
        public const string ControlKey_FilterGrid = "FFilterGrid";

        public const string JSONKey_CompareTypes = "CompareTypes";

        public const string JSONKey_Logics = "Logics";
    }

    /// <summary>What a compare type writes: a binary operator, a like pattern, a list, a null test, or a day range.</summary>
    internal enum CompareKind
    {
        Binary,
        Like,
        List,
        Null
    }

    /// <summary>An item of the filter grid's lists: its Id, the Name shown, the SQL Operate.</summary>
    public class FilterLogic
    {
        internal FilterLogic(string id, string name, string operate)
        {
            Id = id;
            Name = name;
            Operate = operate;
        }

        public string Id { get; }

        public string Name { get; }

        public string Operate { get; }

        internal JSONObject ToJSONObject()
        {
            var json = new JSONObject();
            json.Put("Id", Id);
            json.Put("Name", Name);
            json.Put("Operate", Operate);
            return json;
        }
    }

    /// <summary>A compare type of the filter grid, with what it writes.</summary>
    public class CompareType : FilterLogic
    {
        internal CompareType(string id, string name, string operate, CompareKind kind, string pattern = null)
            : base(id, name, operate)
        {
            Kind = kind;
            Pattern = pattern;
        }

        internal CompareKind Kind { get; }

        /// <summary>The like pattern, {0} the value.</summary>
        internal string Pattern { get; }
    }

    /// <summary>The compare types and logics of the filter grid.</summary>
    public class FilterMetaData
    {
        internal FilterMetaData()
        {
            CompareTypes = new List<CompareType>
            {
                new CompareType("67", "等于", "=", CompareKind.Binary),
                new CompareType("83", "不等于", "<>", CompareKind.Binary),
                new CompareType("21", "大于", ">", CompareKind.Binary),
                new CompareType("22", "小于", "<", CompareKind.Binary),
                new CompareType("36", "大于等于", ">=", CompareKind.Binary),
                new CompareType("39", "小于等于", "<=", CompareKind.Binary),
                new CompareType("17", "包含", "like", CompareKind.Like, "%{0}%"),
                new CompareType("18", "不包含", "not like", CompareKind.Like, "%{0}%"),
                new CompareType("60", "左包含", "like", CompareKind.Like, "{0}%"),
                new CompareType("61", "右包含", "like", CompareKind.Like, "%{0}"),
                new CompareType("338", "IN", "in", CompareKind.List),
                new CompareType("339", "NOT IN", "not in", CompareKind.List),
                new CompareType("32", "为空", "is null", CompareKind.Null),
                new CompareType("33", "不为空", "is not null", CompareKind.Null)
            };
            Logics = new List<FilterLogic>
            {
                new FilterLogic("0", "并且", "AND"),
                new FilterLogic("1", "或者", "OR")
            };
        }

        internal List<CompareType> CompareTypes { get; }

        internal List<FilterLogic> Logics { get; }

        /// <summary>{CompareTypes: [{Id, Name, Operate}], Logics: [{Id, Name, Operate}]}</summary>
        public JSONObject ToJSONObject()
        {
            var json = new JSONObject();
            json.Put(CommonFilterConst.JSONKey_CompareTypes, new JSONArray(CompareTypes.Select(c => (object)c.ToJSONObject())));
            json.Put(CommonFilterConst.JSONKey_Logics, new JSONArray(Logics.Select(l => (object)l.ToJSONObject())));
            return json;
        }

        /// <summary>The compare type of that Id; null when there is none.</summary>
        internal CompareType FindCompareType(string id) => CompareTypes.FirstOrDefault(c => c.Id == id?.Trim());

        /// <summary>The logic of that Id; AND when empty, null when unknown.</summary>
        internal FilterLogic FindLogic(string id) => string.IsNullOrWhiteSpace(id) ? Logics[0] : Logics.FirstOrDefault(l => l.Id == id.Trim());
    }

    /// <summary>A field the filter grid offers.</summary>
    public class FilterField
    {
        public string Key { get; set; }

        /// <summary>The name the filter rows and the SQL use.</summary>
        public string FieldName { get; set; }

        public LocaleValue Caption { get; set; }

        public string EntityKey { get; set; }

        public LocaleValue EntityCaption { get; set; }

        /// <summary>The value editor of the grid (xtype …).</summary>
        public JSONObject Editor { get; set; }

        /// <summary>The group of compare types the grid offers for the field.</summary>
        public string CompareGroupID { get; set; }

        public string DefaultCompareID { get; set; }

        /// <summary>How the value is written: SqlDatetime as {ts''}, SqlDecimal as a number, else N''.</summary>
        public SqlStorageType FieldType { get; set; }

        /// <summary>The kind of metadata element the field comes from.</summary>
        public string ElementTypeID { get; set; }

        /// <summary>Made from a field of the bill's head entity.</summary>
        internal bool IsHeadField { get; set; }

        public JSONObject GetJSONObject()
        {
            var json = new JSONObject();
            json.Put("Key", Key);
            json.Put("FieldName", FieldName);
            json.Put("Caption", Caption?.ToString());
            json.Put("EntityKey", EntityKey);
            json.Put("EntityCaption", EntityCaption?.ToString());
            json.Put("Editor", Editor);
            json.Put("CompareGroupID", CompareGroupID);
            json.Put("DefaultCompareID", DefaultCompareID);
            json.Put("FieldType", FieldType.ToString());
            json.Put("ElementTypeID", ElementTypeID);
            AddJSONProperties(json);
            return json;
        }

        protected virtual void AddJSONProperties(JSONObject json)
        {
        }
    }

    /// <summary>A base-data field of the filter grid: its values are picked from the look-up form.</summary>
    public class FilterLookUpField : FilterField
    {
        public Field LookUpField { get; set; }

        /// <summary>The look-up form's property shown for a picked value.</summary>
        public string SrcFieldName { get; set; }

        protected override void AddJSONProperties(JSONObject json)
        {
            json.Put("LookUpFormId", (LookUpField as BaseDataField)?.LookUpObject?.FormId);
            json.Put("SrcFieldName", SrcFieldName);
        }
    }

    /// <summary>A row of the filter grid.</summary>
    public class FilterRow
    {
        internal string LeftBracket { get; set; }

        internal string FieldName { get; set; }

        public CompareType CompareType { get; set; }

        public string Value { get; set; }

        internal string RightBracket { get; set; }

        /// <summary>How the row joins the next one.</summary>
        internal FilterLogic Logic { get; set; }

        internal JSONObject ToJSONObject()
        {
            var json = new JSONObject();
            json.Put("Left", LeftBracket ?? string.Empty);
            json.Put("FieldName", FieldName);
            json.Put("Compare", CompareType?.Id);
            json.Put("Value", Value ?? string.Empty);
            json.Put("Right", RightBracket ?? string.Empty);
            json.Put("Logic", Logic?.Id ?? "0");
            return json;
        }
    }

    /// <summary>The filter of a form: its fields, and the rows of the filter grid (see the file's head for their JSON).</summary>
    public class FilterObject
    {
        private string _setting;

        public FilterMetaData FilterMetaData { get; set; }

        public List<FilterField> AllFilterFieldList { get; } = new List<FilterField>();

        public List<FilterRow> FilterRows { get; set; } = new List<FilterRow>();

        private FilterMetaData MetaData => FilterMetaData ?? (FilterMetaData = new FilterMetaData());

        /// <summary>Adds the field; one of the same FieldName is replaced.</summary>
        public void AddField(FilterField field)
        {
            int index = AllFilterFieldList.FindIndex(f => string.Equals(f.FieldName, field.FieldName, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                AllFilterFieldList[index] = field;
            }
            else
            {
                AllFilterFieldList.Add(field);
            }
        }

        /// <summary>The entities the filter selects from, as the grid has them; the stand-in filters all fields it holds.</summary>
        public void SetSelectEntity(string entityKeys)
        {
        }

        /// <summary>The fields of that entity ("FBILLHEAD" is the head, any case) as the grid takes them.</summary>
        public JSONArray GetFilterFieldListByEntityKey(string entityKey)
        {
            bool head = string.Equals(entityKey, "FBillHead", StringComparison.OrdinalIgnoreCase);
            return new JSONArray(AllFilterFieldList
                .Where(f => string.Equals(f.EntityKey, entityKey, StringComparison.OrdinalIgnoreCase) || (head && f.IsHeadField))
                .Select(f => (object)f.GetJSONObject()));
        }

        /// <summary>Every field as the grid takes them.</summary>
        public JSONArray GetAllFilterFieldList()
        {
            return new JSONArray(AllFilterFieldList.Select(f => (object)f.GetJSONObject()));
        }

        /// <summary>The grid's rows as JSON text; setting it reads them into FilterRows.</summary>
        public string Setting
        {
            get => _setting;
            set
            {
                FilterRows = ParseRows(value);
                _setting = value;
            }
        }

        /// <summary>The rows for the grid, in the JSON of Setting.</summary>
        public JSONArray GetFilterRows()
        {
            return new JSONArray(FilterRows.Select(r => (object)r.ToJSONObject()));
        }

        /// <summary>
        /// The rows as the host's SQL: FBillNo = N'SO1', FName Like N'%a%', FId in (N'1',N'2'), FDate &gt;= {ts'2026-01-01'},
        /// joined by their logic, with their brackets.
        /// </summary>
        public string GetFilterSQLString(Context ctx, DateTime? currentTime)
        {
            var sql = new StringBuilder();
            FilterLogic logic = null;
            for (int i = 0; i < FilterRows.Count; i++)
            {
                FilterRow row = FilterRows[i];
                int rowNumber = i + 1;
                FilterField field = FindField(row.FieldName);
                if (field == null)
                {
                    throw new KDBusinessException("FilterFieldNotExist", string.Format("过滤条件第{0}行的字段“{1}”不存在", rowNumber, row.FieldName));
                }
                if (i > 0)
                {
                    sql.Append(' ').Append(logic.Operate).Append(' ');
                }
                sql.Append(row.LeftBracket).Append(WriteCondition(field, row, rowNumber)).Append(row.RightBracket);
                logic = row.Logic ?? MetaData.Logics[0];
            }
            return sql.ToString();
        }

        private FilterField FindField(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return null;
            }
            return AllFilterFieldList.FirstOrDefault(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase))
                ?? AllFilterFieldList.FirstOrDefault(f => string.Equals(f.Key, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        private static string WriteCondition(FilterField field, FilterRow row, int rowNumber)
        {
            string name = field.FieldName;
            string value = row.Value ?? string.Empty;
            CompareType compare = row.CompareType;
            switch (compare.Kind)
            {
                case CompareKind.Like:
                    string like = compare.Operate == "not like" ? "Not Like" : "Like";
                    return string.Format("{0} {1} N'{2}'", name, like, Quote(string.Format(compare.Pattern, value)));
                case CompareKind.List:
                    List<string> items = value.Split(new[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                    if (items.Count == 0)
                    {
                        throw new KDBusinessException("FilterValueEmpty", string.Format("过滤条件第{0}行“{1}”的{2}没有值", rowNumber, field.Caption, compare.Name));
                    }
                    return string.Format("{0} {1} ({2})", name, compare.Operate, string.Join(",", items.Select(s => WriteValue(field, s, rowNumber))));
                case CompareKind.Null:
                    return string.Format("{0} {1}", name, compare.Operate.ToUpperInvariant());
                default:
                    return string.Format("{0} {1} {2}", name, compare.Operate, WriteValue(field, value, rowNumber));
            }
        }

        private static string WriteValue(FilterField field, string value, int rowNumber)
        {
            switch (field.FieldType)
            {
                case SqlStorageType.SqlDatetime:
                    if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    {
                        throw new KDBusinessException("FilterValueNotDate", string.Format("过滤条件第{0}行“{1}”的值“{2}”不是日期", rowNumber, field.Caption, value));
                    }
                    return WriteDate(date);
                case SqlStorageType.SqlDecimal:
                    if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number))
                    {
                        throw new KDBusinessException("FilterValueNotNumber", string.Format("过滤条件第{0}行“{1}”的值“{2}”不是数字", rowNumber, field.Caption, value));
                    }
                    return number.ToString(CultureInfo.InvariantCulture);
                default:
                    return "N'" + Quote(value) + "'";
            }
        }

        private static string WriteDate(DateTime date)
        {
            string format = date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss";
            return "{ts'" + date.ToString(format, CultureInfo.InvariantCulture) + "'}";
        }

        private static string Quote(string value) => value.Replace("'", "''");

        private List<FilterRow> ParseRows(string setting)
        {
            var rows = new List<FilterRow>();
            if (string.IsNullOrWhiteSpace(setting))
            {
                return rows;
            }
            int rowNumber = 0;
            foreach (JSONObject json in JSONArray.Parse(setting))
            {
                rowNumber++;
                string fieldName = Text(json.Get("FieldName"));
                if (string.IsNullOrWhiteSpace(fieldName))
                {
                    continue;
                }
                string compareText = Text(json.Get("Compare"));
                CompareType compare = MetaData.FindCompareType(compareText);
                if (compare == null)
                {
                    throw new KDBusinessException("FilterCompareNotExist", string.Format("过滤条件第{0}行的比较符“{1}”不存在", rowNumber, compareText));
                }
                rows.Add(new FilterRow
                {
                    LeftBracket = Text(json.Get("Left")).Trim(),
                    FieldName = fieldName.Trim(),
                    CompareType = compare,
                    Value = Text(json.Get("Value")),
                    RightBracket = Text(json.Get("Right")).Trim(),
                    Logic = MetaData.FindLogic(Text(json.Get("Logic")))
                });
            }
            return rows;
        }

        /// <summary>A cell's text; a list of values is joined by commas.</summary>
        private static string Text(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is string s)
            {
                return s;
            }
            if (value is IEnumerable list && !(value is JSONObject))
            {
                return string.Join(",", list.Cast<object>().Select(Text));
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public partial class Form
    {
        /// <summary>The services of the form's models; this host's forms need none.</summary>
        public FormServiceProvider GetFormServiceProvider(bool isMobile = false)
        {
            return new FormServiceProvider();
        }
    }
}

namespace Kingdee.BOS.Model.CommonFilter
{
    /// <summary>The filter model of a form's filter grid: the form, its context, and its FilterObject.</summary>
    public class CommonFilterModel
    {
        public FilterObject FilterObject { get; } = new FilterObject();

        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        /// <summary>The bill that is filtered.</summary>
        public BusinessInfo BillBusinessInfo { get; protected set; }

        public void SetContext(Context ctx, BusinessInfo businessInfo, FormServiceProvider provider)
        {
            Context = ctx;
            BusinessInfo = businessInfo;
            if (BillBusinessInfo == null)
            {
                BillBusinessInfo = businessInfo;
            }
        }
    }
}

namespace Kingdee.BOS.Model.ListFilter
{
    using Kingdee.BOS.Model.CommonFilter;

    /// <summary>The filter model of a bill's list.</summary>
    public class ListFilterModel : CommonFilterModel
    {
        /// <summary>
        /// Makes the filter fields of the bill: one per field of every entity (not proxy or image fields, nor those
        /// without a field name), entry fields with their entity's caption; a base-data field with its name and number
        /// properties as fields "FKey.Property" besides. fieldKeys limits them to those fields.
        /// </summary>
        public void InitFieldList(FormMetadata metadata, List<string> fieldKeys = null)
        {
            BillBusinessInfo = metadata.BusinessInfo;
            foreach (Entity entity in metadata.BusinessInfo.Entrys)
            {
                foreach (Field field in entity.Fields)
                {
                    if (field is ProxyField || field is ImageField || string.IsNullOrEmpty(field.FieldName))
                    {
                        continue;
                    }
                    if (fieldKeys != null && !fieldKeys.Contains(field.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    FilterField filterField = CreateFilterField(field);
                    FilterObject.AddField(filterField);
                    if (field is BaseDataField baseDataField)
                    {
                        AddLookUpProperty(filterField, baseDataField, baseDataField.SrcDisplayFieldName);
                        AddLookUpProperty(filterField, baseDataField, baseDataField.SrcFindFieldName);
                    }
                }
            }
        }

        private static FilterField CreateFilterField(Field field)
        {
            FilterField filterField;
            if (field is BaseDataField baseDataField)
            {
                filterField = new FilterLookUpField { LookUpField = baseDataField, SrcFieldName = baseDataField.SrcDisplayFieldName };
            }
            else
            {
                filterField = new FilterField();
            }
            filterField.Key = field.Key;
            filterField.FieldName = field.Key;
            filterField.Caption = field.Name;
            filterField.EntityKey = field.Entity?.Key;
            filterField.EntityCaption = field.Entity?.Name;
            filterField.IsHeadField = field.Entity is HeadEntity;
            filterField.ElementTypeID = field.GetType().Name;
            filterField.DefaultCompareID = "67";
            filterField.Editor = field.FilterEditor();
            filterField.FieldType = field.StorageType;
            filterField.CompareGroupID = field.ConditionType;
            return filterField;
        }

        /// <summary>A property of the base data's look-up form as a text field "FKey.Property", captioned "field.property".</summary>
        private void AddLookUpProperty(FilterField owner, BaseDataField field, string property)
        {
            if (string.IsNullOrWhiteSpace(property))
            {
                return;
            }
            string propertyName = property;
            FormMetadata lookUp = string.IsNullOrWhiteSpace(field.LookUpObject?.FormId) ? null : MetaDataServiceHelper.Load(Context, field.LookUpObject.FormId);
            Field lookUpField = lookUp?.BusinessInfo.GetField(property);
            if (lookUpField != null)
            {
                propertyName = lookUpField.Name.ToString();
            }
            var editor = new JSONObject();
            editor.Put("xtype", "textfield");
            FilterObject.AddField(new FilterField
            {
                Key = field.Key + "." + property,
                FieldName = field.Key + "." + property,
                Caption = new LocaleValue(field.Name + "." + propertyName),
                EntityKey = owner.EntityKey,
                EntityCaption = owner.EntityCaption,
                Editor = editor,
                CompareGroupID = "0",
                DefaultCompareID = "67",
                FieldType = SqlStorageType.SqlNvarchar,
                ElementTypeID = typeof(TextField).Name,
                IsHeadField = owner.IsHeadField
            });
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class CommonFilterServiceHelper
    {
        /// <summary>The compare types and logics of the filter grid; every form has the same.</summary>
        public static FilterMetaData GetFilterMetaData(Context ctx, string formId)
        {
            return new FilterMetaData();
        }
    }
}
