// Stand-in for the Kingdee BOS Cloud platform: the host's stores (metadata, business data, the SQL database) and
// the service helpers over them (Kingdee.BOS.ServiceHelper, Kingdee.BOS.Contracts, logs).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Web;
using Microsoft.Data.Sqlite;

namespace Kingdee.BOS.Web
{
    /// <summary>The forms' metadata, read from the metadata JSON files: forms, preset rows and SQL statements.</summary>
    public static class MetadataStore
    {
        private static readonly Dictionary<string, JSONObject> Forms = new Dictionary<string, JSONObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Loads a metadata or data file: {"forms": {id: form}, "rows": {formId: [row]}, "sql": [statement]}.</summary>
        public static void LoadFile(string path)
        {
            JSONObject file = JSONObject.Parse(File.ReadAllText(path));
            if (file.Get("forms") is JSONObject forms)
            {
                foreach (var form in forms)
                {
                    Forms[form.Key] = (JSONObject)form.Value;
                }
            }
            if (file.Get("rows") is JSONObject rows)
            {
                foreach (var table in rows)
                {
                    foreach (object row in (JSONArray)table.Value)
                    {
                        DataStore.Save(table.Key, DataStore.FromJson(table.Key, (JSONObject)row));
                    }
                }
            }
            if (file.Get("sql") is JSONArray statements)
            {
                statements.ForEach(s => Kingdee.BOS.ServiceHelper.DBServiceHelper.Execute(FormRuntime.Context, Convert.ToString(s)));
            }
        }

        /// <summary>Loads every file of the Metadata folder beside the assemblies.</summary>
        public static void LoadDefault()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Metadata");
            foreach (string sql in Directory.GetFiles(folder, "*.sql").OrderBy(f => f))
            {
                Kingdee.BOS.ServiceHelper.DBServiceHelper.Execute(FormRuntime.Context, File.ReadAllText(sql));
            }
            foreach (string json in Directory.GetFiles(folder, "*.json").OrderBy(f => f))
            {
                LoadFile(json);
            }
        }

        public static FormMetadata GetFormMetadata(string formId)
        {
            return formId != null && Forms.TryGetValue(formId, out JSONObject json) ? Build(formId, json) : null;
        }

        private static FormMetadata Build(string formId, JSONObject json)
        {
            var form = new Form { Id = formId, Name = new LocaleValue(Text(json, "name") ?? formId), Source = json };
            form.PlugIns.AddRange(Strings(json, "plugins"));
            form.ListPlugIns.AddRange(Strings(json, "listPlugins"));
            foreach (JSONObject op in Objects(json, "operations"))
            {
                form.FormOperations.Add(new FormOperation
                {
                    OperationId = Convert.ToInt64(op.Get("id")),
                    Operation = Text(op, "code"),
                    Name = Text(op, "name"),
                    OperationName = new LocaleValue(Text(op, "caption") ?? Text(op, "code"))
                });
            }
            var info = new BusinessInfo { Form = form };
            var head = new HeadEntity { Key = "FBillHead", Name = form.Name, EntryName = "FBillHead" };
            AddFields(head, json);
            info.Entrys.Add(head);
            foreach (JSONObject e in Objects(json, "entries"))
            {
                string key = Text(e, "key");
                Entity entity = Text(e, "type") == "subhead" ? (Entity)new SubHeadEntity() : new EntryEntity();
                entity.Key = key;
                entity.Name = new LocaleValue(Text(e, "name") ?? key);
                entity.EntryName = Text(e, "property") ?? Trim(key);
                entity.Source = e;
                AddFields(entity, e);
                info.Entrys.Add(entity);
            }
            var layout = new LayoutInfo();
            layout.FormAppearance.Key = formId;
            foreach (string item in Strings(json, "menu"))
            {
                layout.FormAppearance.Menu.BarItems.Add(new Appearance { Key = item, ControlType = "barItem" });
            }
            foreach (JSONObject c in Objects(json, "controls"))
            {
                layout.Appearances.Add(new Appearance { Key = Text(c, "key"), ControlType = Text(c, "type"), Name = new LocaleValue(Text(c, "name") ?? Text(c, "key")), Source = c });
            }
            foreach (Field field in info.GetFieldList())
            {
                layout.Appearances.Add(new Appearance { Key = field.Key, ControlType = "field", Name = field.Name, Source = field.Source });
            }
            return new FormMetadata { Id = formId, BusinessInfo = info, LayoutInfo = layout };
        }

        private static void AddFields(Entity entity, JSONObject json)
        {
            foreach (JSONObject f in Objects(json, "fields"))
            {
                Field field = NewField(Text(f, "type"), f);
                field.Key = Text(f, "key");
                field.Name = new LocaleValue(Text(f, "name") ?? field.Key);
                field.PropertyName = Text(f, "property") ?? Trim(field.Key);
                field.FieldName = f.ContainsKey("fieldName") ? Text(f, "fieldName") : field.Key;
                field.Entity = entity;
                field.Source = f;
                entity.Fields.Add(field);
            }
        }

        private static Field NewField(string type, JSONObject f)
        {
            switch (type)
            {
                case "locale": return new MultiLangTextField();
                case "checkbox": return new CheckBoxField();
                case "combo": return new ComboField();
                case "decimal": return new DecimalField();
                case "date": return new DateTimeField();
                case "image": return new ImageField();
                case "proxy": return new ProxyField();
                case "basedata":
                case "org":
                    BaseDataField field = type == "org" ? new OrgField() : new BaseDataField();
                    field.LookUpObject = new LookUpObject { FormId = Text(f, "lookup") };
                    field.SrcDisplayFieldName = Text(f, "display");
                    field.SrcFindFieldName = Text(f, "find");
                    field.RefPropertyKeys = Strings(f, "refProperties").Select(k => new RefPropertyElement { Key = k }).ToList();
                    return field;
                default: return new TextField();
            }
        }

        internal static string Trim(string key) => key != null && key.Length > 1 && key[0] == 'F' ? key.Substring(1) : key;

        private static string Text(JSONObject json, string key) => json.Get(key)?.ToString();

        private static IEnumerable<string> Strings(JSONObject json, string key) => (json.Get(key) as JSONArray ?? new JSONArray()).Select(Convert.ToString);

        private static IEnumerable<JSONObject> Objects(JSONObject json, string key) => (json.Get(key) as JSONArray ?? new JSONArray()).OfType<JSONObject>();
    }

    /// <summary>The business data: one table of objects per form id.</summary>
    public static class DataStore
    {
        private static readonly Dictionary<string, List<DynamicObject>> Tables = new Dictionary<string, List<DynamicObject>>(StringComparer.OrdinalIgnoreCase);
        private static long _sequence = 100000;

        public static List<DynamicObject> Table(string formId)
        {
            if (!Tables.TryGetValue(formId ?? string.Empty, out List<DynamicObject> table))
            {
                table = new List<DynamicObject>();
                Tables[formId ?? string.Empty] = table;
            }
            return table;
        }

        /// <summary>The stored object of that id; a form (BOS_ObjectType) is found by its metadata as well.</summary>
        public static DynamicObject Find(string formId, string id)
        {
            DynamicObject found = Table(formId).FirstOrDefault(o => string.Equals(Convert.ToString(o["Id"]), id, StringComparison.OrdinalIgnoreCase));
            if (found == null && string.Equals(formId, "BOS_ObjectType", StringComparison.OrdinalIgnoreCase))
            {
                FormMetadata form = MetadataStore.GetFormMetadata(id);
                if (form != null)
                {
                    found = new DynamicObject(new DynamicObjectType(formId));
                    found["Id"] = form.Id;
                    found["Name"] = form.BusinessInfo.GetForm().Name;
                }
            }
            return found;
        }

        public static long NextId() => ++_sequence;

        /// <summary>Stores a copy of the object: one without Id takes the next number of the sequence; one with a stored Id replaces it.</summary>
        public static void Save(string formId, DynamicObject saved)
        {
            if (Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(saved["Id"]))
            {
                saved["Id"] = NextId();
            }
            DynamicObject obj = Copy(saved);
            List<DynamicObject> table = Table(formId);
            int index = table.FindIndex(o => string.Equals(Convert.ToString(o["Id"]), Convert.ToString(obj["Id"]), StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                table[index] = obj;
            }
            else
            {
                table.Add(obj);
            }
        }

        /// <summary>A copy of the object with copies of its entry rows; the base data it refers to is shared.</summary>
        internal static DynamicObject Copy(DynamicObject source)
        {
            var copy = new DynamicObject(source.DynamicObjectType);
            foreach (string name in source.PropertyNames.ToList())
            {
                copy[name] = source[name] is DynamicObjectCollection rows ? new DynamicObjectCollection(rows.Select(Copy)) : source[name];
            }
            return copy;
        }

        /// <summary>A row is audited unless it holds an FDocumentStatus other than C.</summary>
        internal static bool IsAudited(DynamicObject row) => row?["FDocumentStatus"] == null || Convert.ToString(row["FDocumentStatus"]) == "C";

        /// <summary>A data row of a data file: nested objects become DynamicObjects, arrays of objects collections.</summary>
        public static DynamicObject FromJson(string formId, JSONObject json)
        {
            var obj = new DynamicObject(new DynamicObjectType(formId));
            foreach (var p in json)
            {
                switch (p.Value)
                {
                    case JSONObject nested:
                        obj[p.Key] = FromJson(p.Key, nested);
                        break;
                    case JSONArray rows:
                        obj[p.Key] = new DynamicObjectCollection(rows.OfType<JSONObject>().Select(r => FromJson(p.Key, r)));
                        break;
                    default:
                        obj[p.Key] = p.Value;
                        break;
                }
            }
            return obj;
        }

        public static void Clear()
        {
            Tables.Clear();
        }
    }
}

namespace Kingdee.BOS
{
    public enum KDDbType
    {
        String
    }

    public class SqlParam
    {
        /// <summary>
        /// The database type is dropped and only the name and value are kept. SQLite then infers
        /// the type from the value, whereas the platform binds the parameter as the type given.
        /// </summary>
        public SqlParam(string name, KDDbType dbType, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>Resolves the class names that metadata and data rows hold.</summary>
    public static class TypesContainer
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.Ordinal);

        public static Type GetOrRegister(string className)
        {
            if (!Types.TryGetValue(className, out Type type))
            {
                type = FormRuntime.FindType(className);
                Types[className] = type;
            }
            return type;
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class MetaDataServiceHelper
    {
        public static FormMetadata Load(Context ctx, string formId, bool isReadonly = true) => MetadataStore.GetFormMetadata(formId);

        public static FormMetadata GetFormMetaData(Context ctx, string formId) => MetadataStore.GetFormMetadata(formId);
    }

    public static class FormMetaDataCache
    {
        /// <summary>
        /// There is no cache: each call builds a new FormMetadata from the JSON. The platform's
        /// cache keeps the metadata it has loaded.
        /// </summary>
        public static FormMetadata GetCachedFormMetaData(Context ctx, string formId) => MetadataStore.GetFormMetadata(formId);
    }

    public static class BusinessDataServiceHelper
    {
        /// <summary>The stored objects of the form (the selector names columns the caller reads; all are there).</summary>
        public static DynamicObject[] Load(Context ctx, string formId, List<SelectorItemInfo> selector = null)
        {
            return DataStore.Table(formId).ToArray();
        }

        /// <summary>
        /// The selector and filter are ignored, and every stored object of the form comes back. The
        /// platform returns only the objects that match the filter.
        /// </summary>
        public static DynamicObject[] LoadFromCache(Context ctx, string formId, object selector, object filter) => Load(ctx, formId);

        public static DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type) => LoadSingle(ctx, pk, type.Name);

        /// <summary>
        /// The object returned is the one held in DataStore, not a copy, so changing it changes the
        /// stored data without a save. The platform loads a new object from the database on each
        /// call.
        /// </summary>
        public static DynamicObject LoadSingle(Context ctx, object pk, string formId) => DataStore.Find(formId, Convert.ToString(pk));

        public static void Save(Context ctx, DynamicObject obj) => DataStore.Save(obj.DynamicObjectType.Name, obj);
    }

    public static class TimeServiceHelper
    {
        /// <summary>
        /// This reads the local machine's clock. The platform returns the time of its server.
        /// </summary>
        public static DateTime GetSystemDateTime(Context ctx) => DateTime.Now;
    }

    /// <summary>SQL on the platform's database: an in-memory SQLite database made from the schema in the Metadata folder.</summary>
    public static class DBServiceHelper
    {
        private static SqliteConnection _connection;
        private static long _sequence = 200000;

        private static SqliteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new SqliteConnection("Data Source=:memory:");
                    _connection.Open();
                }
                return _connection;
            }
        }

        /// <summary>
        /// The numbers come from one in-memory counter that starts again at 200001 in each run, not
        /// from the database. For example, count 2 on a fresh run gives "200001" and "200002".
        /// </summary>
        public static string[] GetSequenceString(Context ctx, int count) => Enumerable.Range(0, count).Select(i => (++_sequence).ToString()).ToArray();

        public static int Execute(Context ctx, string sql, List<SqlParam> paramList = null)
        {
            using (SqliteCommand command = Command(sql, paramList))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, object selector = null, object filter = null, CommandType commandType = CommandType.Text, params SqlParam[] paramList)
        {
            var result = new DynamicObjectCollection();
            // The selector, filter and commandType are not used, and the SQL always runs as text
            // against the SQLite connection.
            using (SqliteCommand command = Command(sql, paramList))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                var type = new DynamicObjectType("QueryResult");
                while (reader.Read())
                {
                    var row = new DynamicObject(type);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    result.Add(row);
                }
            }
            return result;
        }

        private static SqliteCommand Command(string sql, IEnumerable<SqlParam> paramList)
        {
            SqliteCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            foreach (SqlParam p in paramList ?? Enumerable.Empty<SqlParam>())
            {
                command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            }
            return command;
        }
    }

    public static class LogServiceHelper
    {
        public static void WriteLog(Context ctx, LogObject log)
        {
            // The entry is written to the console. The platform stores it in its business
            // operation log.
            Console.WriteLine($"log {log.ObjectTypeId} {log.pkValue} {log.OperateName}: {log.Description}");
        }
    }
}

namespace Kingdee.BOS.Core.Log
{
    public enum LogType
    {
        Debug,
        Information,
        Warning,
        Error
    }

    public enum OperatingEnvironment
    {
        None
    }

    public class LogObject
    {
        public string ObjectTypeId { get; set; }

        public string pkValue { get; set; }

        public string SubSystemId { get; set; }

        public OperatingEnvironment Environment { get; set; }

        public LocaleValue OperateName { get; set; }

        public string Description { get; set; }
    }
}

namespace Kingdee.BOS.Log
{
    public static class Logger
    {
        public static void Error(string subSystem, string message, Exception ex) => Write("ERROR", subSystem, message + (ex == null ? "" : " " + ex.Message));

        public static void Info(string subSystem, string message) => Write("INFO", subSystem, message);

        public static void Debug(string subSystem, string message) => Write("DEBUG", subSystem, message);

        private static void Write(string level, string subSystem, string message)
        {
            Console.WriteLine($"{level} [{subSystem}] {message}");
        }
    }
}

namespace Kingdee.BOS.Contracts
{
    public interface ISaveService
    {
        IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject[] dataObjects);
    }

    public static class ServiceFactory
    {
        public static ISaveService GetSaveService(Context ctx) => new SaveService();

        /// <summary>Checks the fields that the metadata marks required, then stores the objects.</summary>
        private class SaveService : ISaveService
        {
            public IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject[] dataObjects)
            {
                var result = new OperationResult();
                foreach (DynamicObject obj in dataObjects)
                {
                    // Only the head entity's fields marked required are checked, not the entry
                    // rows, and no other validation runs. The platform also checks required entry
                    // fields and runs the form's validators.
                    foreach (Field field in info.Entrys[0].Fields.Where(f => Kingdee.BOS.Util.ObjectUtils.Object2Bool(f.Source.Get("required"), false)))
                    {
                        if (Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj[field.PropertyName]))
                        {
                            result.ValidationErrors.Add(new Kingdee.BOS.Core.Validation.ValidationErrorInfo { Message = $"字段“{field.Name}”是必录项" });
                        }
                    }
                }
                result.IsSuccess = result.ValidationErrors.Count == 0;
                if (result.IsSuccess)
                {
                    foreach (DynamicObject obj in dataObjects)
                    {
                        DataStore.Save(info.GetForm().Id, obj);
                        result.OperateResult.Add(new OperateResult { Message = "保存成功：" + obj["Id"] });
                    }
                }
                return result;
            }
        }
    }
}
