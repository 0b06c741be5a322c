// Stand-in for the Kingdee BOS Cloud platform: the data model of a page (Kingdee.BOS.Model) and the bill model.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Web;

namespace Kingdee.BOS.Model
{
    /// <summary>A page's data: the head's properties on DataObject, an entry's rows in its collection property.</summary>
    public class DynamicFormModel : IDynamicFormModel
    {
        private readonly Action<DataChangedEventArgs> _dataChanged;
        private readonly Dictionary<string, int> _currentRows = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private int _initi;

        public DynamicFormModel()
        {
        }

        internal DynamicFormModel(Context ctx, BusinessInfo info, Action<DataChangedEventArgs> dataChanged)
        {
            Context = ctx;
            BusinessInfo = info;
            _dataChanged = dataChanged;
            DataObject = new DynamicObject(info?.GetDynamicObjectType());
        }

        public Context Context { get; protected set; }

        public BusinessInfo BusinessInfo { get; protected set; }

        public DynamicObject DataObject { get; protected set; }

        public void SetContext(Context ctx, BusinessInfo info, FormServiceProvider provider)
        {
            Context = ctx;
            BusinessInfo = info;
            DataObject = new DynamicObject(info.GetDynamicObjectType());
        }

        /// <summary>New data: empty entries and the fields' default values (a check box is unchecked).</summary>
        public void CreateNewData()
        {
            DataObject = new DynamicObject(BusinessInfo?.GetDynamicObjectType());
            if (BusinessInfo == null)
            {
                return;
            }
            BeginIniti();
            foreach (Entity entity in BusinessInfo.Entrys)
            {
                if (!(entity is HeadEntity))
                {
                    DataObject[entity.EntryName] = new DynamicObjectCollection();
                    continue;
                }
                foreach (Field field in entity.Fields.Where(f => f.Source.ContainsKey("default") || f is CheckBoxField))
                {
                    SetValue(field.Key, field.Source.Get("default"));
                }
            }
            EndIniti();
        }

        /// <summary>A stored object opened for editing: a copy, entry rows included, so that only Save stores changes.</summary>
        public void Load(DynamicObject stored)
        {
            DataObject = DataStore.Copy(stored);
            foreach (Entity entity in BusinessInfo.Entrys.Where(e => !(e is HeadEntity) && !(DataObject[e.EntryName] is DynamicObjectCollection)))
            {
                DataObject[entity.EntryName] = new DynamicObjectCollection();
            }
        }

        public object GetPKValue() => DataObject["Id"];

        public object GetValue(string key) => GetValue(key, -1);

        public object GetValue(string key, int row)
        {
            Field field = BusinessInfo?.GetField(key);
            DynamicObject target = Target(field, row, false);
            return target?[field?.PropertyName ?? key];
        }

        public void SetValue(string key, object value) => SetValue(key, value, -1);

        /// <summary>Stores a value by the field's type, then raises DataChanged (not between BeginIniti and EndIniti).</summary>
        public void SetValue(string key, object value, int row)
        {
            Field field = BusinessInfo?.GetField(key);
            DynamicObject target = Target(field, row, true);
            if (target == null)
            {
                return;
            }
            string property = field?.PropertyName ?? key;
            object oldValue = target[property];
            object newValue = Convert(field, value, oldValue);
            target[property] = newValue;
            if (_initi == 0 && field != null && !Equals(oldValue, newValue))
            {
                _dataChanged?.Invoke(new DataChangedEventArgs { Field = field });
            }
        }

        public void SetItemValueByID(string key, object id, int row) => SetValue(key, id, row);

        private object Convert(Field field, object value, object oldValue)
        {
            switch (field)
            {
                case BaseDataField baseData:
                    if (value is DynamicObject || ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                    {
                        return value is DynamicObject ? value : null;
                    }
                    return DataStore.Find(baseData.LookUpObject?.FormId, value.ToString());
                case MultiLangTextField _:
                    if (value == null || value is LocaleValue)
                    {
                        return value;
                    }
                    var text = (LocaleValue)((oldValue as LocaleValue)?.Clone() ?? new LocaleValue());
                    text[Context.UserLocale.LCID] = value.ToString();
                    return text;
                case CheckBoxField _:
                    return ObjectUtils.Object2Bool(value, false);
                default:
                    return value;
            }
        }

        /// <summary>The object that holds the field: the head, or the entry row (the current one when row is -1).</summary>
        private DynamicObject Target(Field field, int row, bool create)
        {
            if (field == null || field.Entity is HeadEntity)
            {
                return DataObject;
            }
            DynamicObjectCollection rows = Rows(field.Entity);
            int index = row >= 0 ? row : GetEntryCurrentRowIndex(field.Entity.Key);
            if (index < 0)
            {
                return null;
            }
            while (create && index >= rows.Count)
            {
                rows.Add(NewRow(field.Entity));
            }
            return index < rows.Count ? rows[index] : null;
        }

        private DynamicObjectCollection Rows(Entity entity)
        {
            if (!(DataObject[entity.EntryName] is DynamicObjectCollection rows))
            {
                rows = new DynamicObjectCollection();
                DataObject[entity.EntryName] = rows;
            }
            return rows;
        }

        private static DynamicObject NewRow(Entity entity)
        {
            var row = new DynamicObject(new DynamicObjectType(entity.Key));
            foreach (Field field in entity.Fields)
            {
                row[field.PropertyName] = field is CheckBoxField ? (object)false : null;
            }
            return row;
        }

        private Entity Entry(string entryKey) => BusinessInfo?.GetEntity(entryKey) ?? throw new KDException("BOS", "单据体不存在：" + entryKey);

        public int GetEntryRowCount(string entryKey) => Rows(Entry(entryKey)).Count;

        public int GetEntryCurrentRowIndex(string entryKey)
        {
            return _currentRows.TryGetValue(entryKey, out int row) ? row : GetEntryRowCount(entryKey) > 0 ? 0 : -1;
        }

        /// <summary>Makes a row current, by its entry's key or by the key of one of its fields.</summary>
        public void SetEntryCurrentRowIndex(string key, int row)
        {
            Field field = BusinessInfo?.GetField(key);
            _currentRows[field?.Entity.Key ?? key] = row;
        }

        public void CreateNewEntryRow(string entryKey)
        {
            Entity entity = Entry(entryKey);
            DynamicObjectCollection rows = Rows(entity);
            rows.Add(NewRow(entity));
            _currentRows[entity.Key] = rows.Count - 1;
        }

        public void CreateNewEntryRow(Entity entity, int row)
        {
            DynamicObjectCollection rows = Rows(entity);
            int index = row < 0 || row > rows.Count ? rows.Count : row;
            rows.Insert(index, NewRow(entity));
            _currentRows[entity.Key] = index;
        }

        public void DeleteEntryRow(string entryKey, int row) => Rows(Entry(entryKey)).RemoveAt(row);

        public void DeleteEntryData(string entryKey) => Rows(Entry(entryKey)).Clear();

        public DynamicObjectCollection GetEntityDataObject(Entity entity) => entity is HeadEntity ? new DynamicObjectCollection { DataObject } : Rows(entity);

        public void BeginIniti() => _initi++;

        public void EndIniti() => _initi = Math.Max(0, _initi - 1);
    }
}

namespace Kingdee.BOS.Model.Bill
{
    public class BillModel : DynamicFormModel
    {
    }
}

namespace Kingdee.BOS.Business.DynamicForm.DefaultValue
{
    /// <summary>The model applies the fields' default values itself; this marks the service in the provider.</summary>
    public class DefaultValueCalculator : Kingdee.BOS.Core.DynamicForm.IDefaultValueCalculator
    {
    }
}
