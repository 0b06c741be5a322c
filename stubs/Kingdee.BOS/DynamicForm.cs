// Stand-in for the Kingdee BOS Cloud platform: the form runtime's public types (Kingdee.BOS.Core.DynamicForm and
// its plug-in namespaces, bills, lists), as the IBPM plug-ins use them.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public enum ShowType
    {
        Default,
        Modal,
        MainNewTabPage,
        InContainer,
        InCurrentForm
    }

    public enum MessageBoxType
    {
        Notice,
        Advise,
        Error
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public class OpenStyle
    {
        public ShowType ShowType { get; set; } = ShowType.Default;

        public string TagetKey { get; set; }
    }

    public class FormShowParameter
    {
        public string FormId { get; set; }

        public string PageId { get; set; }

        public string Caption { get; set; }

        public Context Context { get; set; }

        public OperationStatus Status { get; set; } = OperationStatus.ADDNEW;

        public OpenStyle OpenStyle { get; set; } = new OpenStyle();

        public int Width { get; set; }

        public int Height { get; set; }

        public Dictionary<string, string> CustomParams { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, object> CustomComplexParams { get; } = new Dictionary<string, object>();

        public object GetCustomParameter(string key)
        {
            if (CustomComplexParams.TryGetValue(key, out object value))
            {
                return value;
            }
            return CustomParams.TryGetValue(key, out string text) ? text : null;
        }

        public void SetCustomParameter(string key, object value) => CustomComplexParams[key] = value;
    }

    public class DynamicFormShowParameter : FormShowParameter
    {
    }

    public class FormResult
    {
        public FormResult(object returnData)
        {
            ReturnData = returnData;
        }

        public object ReturnData { get; }
    }

    public interface IDynamicFormModel
    {
        object GetValue(string key);

        object GetValue(string key, int row);

        void SetValue(string key, object value);

        void SetValue(string key, object value, int row);

        void SetItemValueByID(string key, object id, int row);

        object GetPKValue();

        int GetEntryRowCount(string entryKey);

        int GetEntryCurrentRowIndex(string entryKey);

        void CreateNewEntryRow(string entryKey);

        void CreateNewEntryRow(Entity entity, int row);

        void DeleteEntryRow(string entryKey, int row);

        void DeleteEntryData(string entryKey);

        DynamicObjectCollection GetEntityDataObject(Entity entity);

        void BeginIniti();

        void EndIniti();
    }

    public interface IDynamicFormView
    {
        Context Context { get; }

        string PageId { get; }

        IDynamicFormModel Model { get; }

        FormShowParameter OpenParameter { get; }

        IDynamicFormView ParentFormView { get; }

        BusinessInfo BusinessInfo { get; }

        BusinessInfo BillBusinessInfo { get; }

        LayoutInfo LayoutInfo { get; }

        Dictionary<string, object> Session { get; }

        Control GetControl(string key);

        T GetControl<T>(string key) where T : Control;

        BarItemControl GetMainBarItem(string key);

        IDynamicFormView GetView(string pageId);

        void ShowForm(FormShowParameter param);

        void ShowForm(FormShowParameter param, Action<FormResult> callback);

        void ShowMessage(string message, MessageBoxType type = MessageBoxType.Notice);

        void ShowErrMessage(string message, string title = "", MessageBoxType type = MessageBoxType.Notice);

        void SetClientDialogResult(MessageBoxResult result);

        void SetClientReturnData(object data);

        void ReturnToParentWindow(object data);

        void SendDynamicFormAction(IDynamicFormView view);

        void SetFormTitle(LocaleValue title);

        void AddAction(string actionName, object value);

        void UpdateView(string key);

        void Refresh();

        void Close();
    }

    /// <summary>The client's side of a page: events sent to it from another page.</summary>
    public interface IDynamicFormViewService
    {
        void CustomEvents(string pageId, string eventName, string eventArgs);
    }

    public interface IDefaultValueCalculator
    {
    }

    public class FormServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Add(Type type, object service) => _services[type] = service;
    }

    public class OperateResult
    {
        public string Message { get; set; }
    }

    public class OperateResultCollection : List<OperateResult>
    {
    }

    public interface IOperationResult
    {
        bool IsSuccess { get; }

        OperateResultCollection OperateResult { get; }

        List<Validation.ValidationErrorInfo> ValidationErrors { get; }
    }

    public class OperationResult : IOperationResult
    {
        public bool IsSuccess { get; set; } = true;

        public OperateResultCollection OperateResult { get; } = new OperateResultCollection();

        public List<Validation.ValidationErrorInfo> ValidationErrors { get; } = new List<Validation.ValidationErrorInfo>();
    }
}

namespace Kingdee.BOS.Core.Validation
{
    public class ValidationErrorInfo
    {
        public string Message { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.Operation
{
    public class FormOperationInfo
    {
        public long OperationId { get; set; }

        public string Operation { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    using Kingdee.BOS.Core.DynamicForm.Operation;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.JSON;

    public class InitializeEventArgs : EventArgs
    {
        public InitializeEventArgs(FormShowParameter paramter)
        {
            Paramter = paramter;
        }

        public FormShowParameter Paramter { get; }
    }

    public class BarItemClickEventArgs : EventArgs
    {
        public BarItemClickEventArgs(string barItemKey)
        {
            BarItemKey = barItemKey;
        }

        public string BarItemKey { get; }
    }

    public class DataChangedEventArgs : EventArgs
    {
        public Field Field { get; set; }
    }

    public class BeforeUpdateValueEventArgs : EventArgs
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }

    public class BeforeF7SelectEventArgs : EventArgs
    {
        public string FieldKey { get; set; }

        public int Row { get; set; }

        public bool IsShowApproved { get; set; } = true;

        public ListRegularFilterParameter ListFilterParameter { get; } = new ListRegularFilterParameter();
    }

    public class BeforeSetItemValueByNumberArgs : EventArgs
    {
        public bool IsShowApproved { get; set; } = true;
    }

    public class BeforeFilterGridF7SelectEventArgs : EventArgs
    {
        public object CommonFilterModel { get; set; }
    }

    public class TreeNodeArgs : EventArgs
    {
        public string Key { get; set; }

        public string NodeId { get; set; }
    }

    public class CustomEventsArgs : EventArgs
    {
        public string Key { get; set; }

        public string EventName { get; set; }

        public string EventArgs { get; set; }
    }

    public class BeforeClosedEventArgs : EventArgs
    {
    }

    public class AfterDoOperationEventArgs : EventArgs
    {
        public FormOperationInfo Operation { get; set; }

        public IOperationResult OperationResult { get; set; }
    }

    public class CreateControlEventArgs : EventArgs
    {
        public Appearance ControlAppearance { get; set; }

        /// <summary>The control's client settings.</summary>
        public JSONObject Control { get; set; } = new JSONObject();
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BeforeSaveEventArgs : EventArgs
    {
    }
}

namespace Kingdee.BOS.Core.List.PlugIn.Args
{
    public class ListRowDoubleClickArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    public abstract class AbstractDynamicFormPlugIn
    {
        public IDynamicFormView View { get; set; }

        public IDynamicFormModel Model => View?.Model;

        public Context Context => View?.Context;

        public virtual void OnInitialize(InitializeEventArgs e) { }

        public virtual void AfterCreateNewData(EventArgs e) { }

        public virtual void OnLoad(EventArgs e) { }

        public virtual void BeforeBindData(EventArgs e) { }

        public virtual void AfterBindData(EventArgs e) { }

        public virtual void BarItemClick(BarItemClickEventArgs e) { }

        public virtual void DataChanged(DataChangedEventArgs e) { }

        public virtual void BeforeUpdateValue(BeforeUpdateValueEventArgs e) { }

        public virtual void BeforeF7Select(BeforeF7SelectEventArgs e) { }

        public virtual void BeforeSetItemValueByNumber(BeforeSetItemValueByNumberArgs e) { }

        public virtual void BeforeFilterGridF7Select(BeforeFilterGridF7SelectEventArgs e) { }

        public virtual List<TreeNode> GetTreeViewData(TreeNodeArgs e) => null;

        public virtual void TreeNodeClick(TreeNodeArgs e) { }

        public virtual void CustomEvents(CustomEventsArgs e) { }

        public virtual void AfterDoOperation(AfterDoOperationEventArgs e) { }

        public virtual void BeforeClosed(BeforeClosedEventArgs e) { }
    }

    public abstract class AbstractDynamicWebFormBuilderPlugIn
    {
        public virtual void CreateControl(CreateControlEventArgs e) { }
    }

    public class DynamicFormModelPlugInProxy
    {
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    using Kingdee.BOS.Core.Bill.PlugIn.Args;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;

    public abstract class AbstractBillPlugIn : AbstractDynamicFormPlugIn
    {
        public virtual void BeforeSave(BeforeSaveEventArgs e) { }
    }
}

namespace Kingdee.BOS.Core.Base.PlugIn
{
    using Kingdee.BOS.Core.Bill.PlugIn;

    public abstract class AbstractBasePlugIn : AbstractBillPlugIn
    {
    }
}

namespace Kingdee.BOS.Core.Bill
{
    using Kingdee.BOS.Core.DynamicForm;

    public class BillShowParameter : DynamicFormShowParameter
    {
        public string PKey { get; set; }
    }
}

namespace Kingdee.BOS.Core.List
{
    using Kingdee.BOS.Core.DynamicForm;

    public class ListRegularFilterParameter
    {
        public string Filter { get; set; } = string.Empty;
    }

    public class ListShowParameter : DynamicFormShowParameter
    {
        public bool IsLookUp { get; set; }

        public bool MultiSelect { get; set; } = true;

        public bool IsShowFilter { get; set; } = true;

        public bool IsUseDefaultScheme { get; set; }

        public bool IsShowUsed { get; set; }

        public ListRegularFilterParameter ListFilterParameter { get; } = new ListRegularFilterParameter();
    }

    public class ListSelectedRow
    {
        public ListSelectedRow(string primaryKeyValue, string name)
        {
            PrimaryKeyValue = primaryKeyValue;
            Name = name;
        }

        public string PrimaryKeyValue { get; }

        public string Name { get; }
    }

    public class ListSelectedRowCollection : List<ListSelectedRow>
    {
    }

    public interface IListView : IDynamicFormView
    {
        ListSelectedRow CurrentSelectedRowInfo { get; }

        ListSelectedRowCollection SelectedRowsInfo { get; }
    }
}

namespace Kingdee.BOS.Core.List.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.Core.List.PlugIn.Args;

    public abstract class AbstractListPlugIn : AbstractDynamicFormPlugIn
    {
        public IListView ListView => View as IListView;

        public virtual void ListRowDoubleClick(ListRowDoubleClickArgs e) { }

        public virtual void ToolBarItemClick(BarItemClickEventArgs e) { }
    }

    public class ListModelPlugInProxy : Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormModelPlugInProxy
    {
    }
}
