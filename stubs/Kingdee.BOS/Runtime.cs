// Stand-in for the Kingdee BOS Cloud platform: the host's form runtime. It opens forms from their metadata, creates
// their plug-ins and raises their events in the host's order, and records what a user of the web client would see.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Model;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core
{
    public static class FormConst
    {
        public const string MainPageId = "MainConsole";
    }
}

namespace Kingdee.BOS.Web
{
    /// <summary>The host: open pages and what happened on them, in order.</summary>
    public static class FormRuntime
    {
        public static Context Context { get; set; } = new Context();

        public static Dictionary<string, DynamicFormView> Pages { get; } = new Dictionary<string, DynamicFormView>(StringComparer.OrdinalIgnoreCase);

        public static List<string> Log { get; } = new List<string>();

        public static DynamicFormView MainPage { get; private set; }

        static FormRuntime()
        {
            Reset();
        }

        /// <summary>Closes every page and starts again with the main page only.</summary>
        public static void Reset()
        {
            Pages.Clear();
            Log.Clear();
            MainPage = new DynamicFormView(new DynamicFormShowParameter { FormId = "BOS_MainConsole", PageId = FormConst.MainPageId }, null, null, null);
            Pages[MainPage.PageId] = MainPage;
        }

        /// <summary>Opens a form as a new top window (its opener is the main page).</summary>
        public static DynamicFormView Open(FormShowParameter param) => MainPage.Open(param, null);

        internal static Type FindType(string className)
        {
            Type type = Type.GetType(className);
            if (type != null)
            {
                return type;
            }
            string name = className.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }

    public class DynamicFormView : IDynamicFormView, IDynamicFormViewService
    {
        private readonly Dictionary<string, Control> _controls = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        private readonly Action<FormResult> _callback;
        private static int _opened;

        internal DynamicFormView(FormShowParameter param, FormMetadata metadata, DynamicFormView parent, Action<FormResult> callback)
        {
            OpenParameter = param;
            Metadata = metadata;
            ParentView = parent;
            _callback = callback;
            Context = param.Context ?? FormRuntime.Context;
            param.PageId = string.IsNullOrEmpty(param.PageId) ? Guid.NewGuid().ToString() : param.PageId;
            Model = new DynamicFormModel(Context, metadata?.BusinessInfo, RaiseDataChanged);
            Sequence = ++_opened;
        }

        /// <summary>The order in which pages were opened.</summary>
        public int Sequence { get; }

        public Context Context { get; }

        public string PageId => OpenParameter.PageId;

        public FormMetadata Metadata { get; }

        public DynamicFormModel Model { get; protected set; }

        IDynamicFormModel IDynamicFormView.Model => Model;

        public FormShowParameter OpenParameter { get; }

        public DynamicFormView ParentView { get; }

        public IDynamicFormView ParentFormView => ParentView;

        public BusinessInfo BusinessInfo => Metadata?.BusinessInfo;

        public BusinessInfo BillBusinessInfo => Metadata?.BusinessInfo;

        public LayoutInfo LayoutInfo => Metadata?.LayoutInfo ?? new LayoutInfo();

        public Dictionary<string, object> Session { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public List<object> PlugIns { get; } = new List<object>();

        public IEnumerable<AbstractDynamicFormPlugIn> FormPlugIns => PlugIns.OfType<AbstractDynamicFormPlugIn>();

        public IReadOnlyDictionary<string, Control> Controls => _controls;

        public object ReturnData { get; private set; }

        public MessageBoxResult DialogResult { get; private set; }

        public LocaleValue Title { get; private set; }

        /// <summary>Client actions sent to the page (AddAction, UpdateView, Refresh), in order.</summary>
        public List<string> Actions { get; } = new List<string>();

        public bool IsClosed { get; private set; }

        public Control GetControl(string key) => GetControl<Control>(key);

        /// <summary>The control of that key, made on first use as the type its layout names (or the type asked for).</summary>
        public T GetControl<T>(string key) where T : Control
        {
            _controls.TryGetValue(key, out Control control);
            if (!(control is T))
            {
                Type type = typeof(T) == typeof(Control) ? ControlType(LayoutInfo.GetAppearance(key)?.ControlType) : typeof(T);
                var made = (Control)Activator.CreateInstance(type);
                made.Key = key;
                if (control != null)
                {
                    made.Visible = control.Visible;
                    made.Enabled = control.Enabled;
                    foreach (var p in control.Properties)
                    {
                        made.Properties[p.Key] = p.Value;
                    }
                }
                _controls[key] = made;
                control = made;
            }
            return (T)control;
        }

        private static Type ControlType(string controlType)
        {
            switch (controlType)
            {
                case "tree": return typeof(TreeView);
                case "tab": return typeof(TabControl);
                case "filtergrid": return typeof(FilterGrid);
                case "dynamictext": return typeof(WorkflowDynamicText);
                case "barItem": return typeof(BarItemControl);
                default: return typeof(Control);
            }
        }

        public BarItemControl GetMainBarItem(string key) => GetControl<BarItemControl>(key);

        public IDynamicFormView GetView(string pageId) => pageId != null && FormRuntime.Pages.TryGetValue(pageId, out DynamicFormView v) ? v : null;

        public void ShowForm(FormShowParameter param) => Open(param, null);

        public void ShowForm(FormShowParameter param, Action<FormResult> callback) => Open(param, callback);

        /// <summary>Opens a child page of this page and raises its events in the host's order.</summary>
        public DynamicFormView Open(FormShowParameter param, Action<FormResult> callback)
        {
            FormMetadata metadata = MetadataStore.GetFormMetadata(param.FormId);
            DynamicFormView view = param is ListShowParameter
                ? new ListView(param, metadata, this, callback)
                : param is BillShowParameter ? new BillView(param, metadata, this, callback) : new DynamicFormView(param, metadata, this, callback);
            FormRuntime.Pages[view.PageId] = view;
            FormRuntime.Log.Add(view.Describe());
            view.Start();
            return view;
        }

        private string Describe()
        {
            string text = $"open {OpenParameter.FormId} page={PageId} show={OpenParameter.OpenStyle.ShowType}";
            if (!string.IsNullOrEmpty(OpenParameter.OpenStyle.TagetKey))
            {
                text += " target=" + OpenParameter.OpenStyle.TagetKey;
            }
            if (!string.IsNullOrEmpty(OpenParameter.Caption))
            {
                text += " caption=" + OpenParameter.Caption;
            }
            if (OpenParameter is BillShowParameter bill && !string.IsNullOrEmpty(bill.PKey))
            {
                text += $" pk={bill.PKey} status={bill.Status}";
            }
            foreach (var p in OpenParameter.CustomParams)
            {
                text += $" {p.Key}={p.Value}";
            }
            if (OpenParameter is ListShowParameter list && !string.IsNullOrEmpty(list.ListFilterParameter.Filter))
            {
                text += " filter=" + list.ListFilterParameter.Filter;
            }
            return text;
        }

        private void Start()
        {
            if (Metadata == null)
            {
                return;
            }
            var form = Metadata.BusinessInfo.GetForm();
            foreach (string className in this is ListView ? form.ListPlugIns : form.PlugIns)
            {
                Type type = FormRuntime.FindType(className) ?? throw new KDException("BOS", "插件类不存在：" + className);
                object plugIn = Activator.CreateInstance(type);
                if (plugIn is AbstractDynamicFormPlugIn formPlugIn)
                {
                    formPlugIn.View = this;
                }
                PlugIns.Add(plugIn);
            }
            foreach (var builder in PlugIns.OfType<AbstractDynamicWebFormBuilderPlugIn>())
            {
                foreach (var appearance in LayoutInfo.Appearances)
                {
                    var args = new CreateControlEventArgs { ControlAppearance = appearance, Control = GetControl(appearance.Key).Properties };
                    Raise(() => builder.CreateControl(args));
                }
            }
            Raise(p => p.OnInitialize(new InitializeEventArgs(OpenParameter)));
            LoadData();
            Raise(p => p.OnLoad(EventArgs.Empty));
            Raise(p => p.BeforeBindData(EventArgs.Empty));
            Raise(p => p.AfterBindData(EventArgs.Empty));
            foreach (var tree in LayoutInfo.Appearances.Where(a => a.ControlType == "tree"))
            {
                Raise(p =>
                {
                    var nodes = p.GetTreeViewData(new TreeNodeArgs { Key = tree.Key });
                    if (nodes != null)
                    {
                        GetControl<TreeView>(tree.Key).Nodes = nodes;
                    }
                });
            }
        }

        /// <summary>New data for a new bill or a dynamic form; a bill opened with PKey loads its stored object.</summary>
        protected virtual void LoadData()
        {
            Model.CreateNewData();
            Raise(p => p.AfterCreateNewData(EventArgs.Empty));
        }

        /// <summary>Raises an event on every form plug-in; an exception reaches the user as an error message, as in the host's client.</summary>
        public bool Raise(Action<AbstractDynamicFormPlugIn> action)
        {
            bool done = true;
            foreach (var plugIn in FormPlugIns.ToList())
            {
                done &= Raise(() => action(plugIn));
            }
            return done;
        }

        private bool Raise(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                ShowErrMessage(ex.Message, "", MessageBoxType.Error);
                return false;
            }
        }

        private void RaiseDataChanged(DataChangedEventArgs e) => Raise(p => p.DataChanged(e));

        /// <summary>
        /// The message type is ignored and nothing is shown. The text is only appended to
        /// FormRuntime.Log, whereas the platform shows a message box in the client.
        /// </summary>
        public void ShowMessage(string message, MessageBoxType type = MessageBoxType.Notice) => FormRuntime.Log.Add($"message [{OpenParameter.FormId}] {message}");

        /// <summary>
        /// The type is ignored here too. The error only goes into FormRuntime.Log, whereas the
        /// platform opens an error message box in the client.
        /// </summary>
        public void ShowErrMessage(string message, string title = "", MessageBoxType type = MessageBoxType.Notice)
        {
            FormRuntime.Log.Add($"error [{OpenParameter.FormId}] {message}" + (string.IsNullOrEmpty(title) ? "" : " | " + title));
        }

        public void SetClientDialogResult(MessageBoxResult result) => DialogResult = result;

        public void SetClientReturnData(object data) => ReturnData = data;

        public void ReturnToParentWindow(object data) => ReturnData = data;

        /// <summary>
        /// The body is empty, so nothing is sent. The platform pushes that view's pending actions
        /// to the client.
        /// </summary>
        public void SendDynamicFormAction(IDynamicFormView view) { }

        public void SetFormTitle(LocaleValue title) => Title = title;

        public void AddAction(string actionName, object value)
        {
            // The action is only recorded as text in Actions. The platform sends it for the client
            // to carry out.
            Actions.Add(actionName + " " + Kingdee.BOS.JSON.KDObjectConverter.SerializeObject(value));
        }

        public void UpdateView(string key) => Actions.Add("UpdateView " + key);

        public void Refresh()
        {
            Actions.Add("Refresh");
            FormRuntime.Log.Add($"refresh {OpenParameter.FormId} page={PageId}");
        }

        /// <summary>Raises BeforeClosed, closes the page and calls its opener's callback with the return data.</summary>
        public void Close()
        {
            if (IsClosed)
            {
                return;
            }
            // The page closes whatever a plug-in does in BeforeClosed, even if it throws. In the
            // platform, a plug-in that sets Cancel on these args keeps the page open.
            Raise(p => p.BeforeClosed(new BeforeClosedEventArgs()));
            IsClosed = true;
            FormRuntime.Pages.Remove(PageId);
            FormRuntime.Log.Add($"close {OpenParameter.FormId} page={PageId}" + (DialogResult == MessageBoxResult.None ? "" : " result=" + DialogResult)
                + (ReturnData == null ? "" : " return=" + Kingdee.BOS.JSON.KDObjectConverter.SerializeObject(ReturnData)));
            _callback?.Invoke(new FormResult(ReturnData));
        }

        public void CustomEvents(string pageId, string eventName, string eventArgs)
        {
            Raise(p => p.CustomEvents(new CustomEventsArgs { Key = pageId, EventName = eventName, EventArgs = eventArgs }));
        }

        // The user's actions on the page, as the example and the tests play them.

        public void ClickBarItem(string key) => Raise(p => p.BarItemClick(new BarItemClickEventArgs(key)));

        public void ClickTreeNode(string treeKey, string nodeId) => Raise(p => p.TreeNodeClick(new TreeNodeArgs { Key = treeKey, NodeId = nodeId }));

        /// <summary>The client sends a control's new value: BeforeUpdateValue, then the field takes it.</summary>
        public void UpdateValue(string key, object value, int row = -1)
        {
            var args = new BeforeUpdateValueEventArgs { Key = key, Value = value };
            // Cancel on these args is not read, so the field still takes args.Value, which a
            // plug-in may have changed. The platform leaves the field as it was when a plug-in
            // cancels.
            Raise(p => p.BeforeUpdateValue(args));
            if (Model.BusinessInfo?.GetField(key) != null)
            {
                Raise(() => Model.SetValue(key, args.Value, row));
            }
        }

        /// <summary>The user types a value; a number typed into a base-data field raises BeforeSetItemValueByNumber, then is looked up.</summary>
        public void SetValue(string key, object value, int row = -1)
        {
            if (Model.BusinessInfo?.GetField(key) is Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField field && value is string number && number.Length > 0)
            {
                var args = new BeforeSetItemValueByNumberArgs();
                Raise(p => p.BeforeSetItemValueByNumber(args));
                DynamicObject found = DataStore.Find(field.LookUpObject?.FormId, number);
                value = args.IsShowApproved && !DataStore.IsAudited(found) ? null : found;
            }
            Raise(() => Model.SetValue(key, value, row));
        }

        public void CreateNewEntryRow(string entryKey) => Raise(() => Model.CreateNewEntryRow(entryKey));

        /// <summary>F7 on a field: BeforeF7Select, then the look-up list of a base-data field, whose returned row the field takes.</summary>
        public void F7(string fieldKey, int row = -1)
        {
            if (row >= 0)
            {
                Model.SetEntryCurrentRowIndex(fieldKey, row);
            }
            var args = new BeforeF7SelectEventArgs { FieldKey = fieldKey, Row = row };
            // The look-up list opens even when a plug-in sets Cancel here. The platform opens no
            // list then.
            Raise(p => p.BeforeF7Select(args));
            if (!(Model.BusinessInfo?.GetField(fieldKey) is Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField field))
            {
                return;
            }
            var list = new ListShowParameter { FormId = field.LookUpObject?.FormId, IsLookUp = true, MultiSelect = false };
            list.OpenStyle.ShowType = ShowType.Modal;
            list.ListFilterParameter.Filter = args.ListFilterParameter.Filter;
            list.CustomParams["IsShowApproved"] = args.IsShowApproved.ToString();
            Open(list, r =>
            {
                if (r.ReturnData is ListSelectedRowCollection rows && rows.Count > 0)
                {
                    Raise(() => Model.SetValue(fieldKey, rows[0].PrimaryKeyValue, row));
                }
            });
        }
    }

    public class BillView : DynamicFormView
    {
        internal BillView(FormShowParameter param, FormMetadata metadata, DynamicFormView parent, Action<FormResult> callback)
            : base(param, metadata, parent, callback)
        {
        }

        protected override void LoadData()
        {
            string pk = (OpenParameter as BillShowParameter)?.PKey;
            DynamicObject stored = string.IsNullOrEmpty(pk) ? null : DataStore.Find(OpenParameter.FormId, pk);
            if (stored == null)
            {
                base.LoadData();
                return;
            }
            Model.Load(stored);
        }

        /// <summary>The Save operation: BeforeSave, the save service (its errors shown), AfterDoOperation with its result.</summary>
        public void Save()
        {
            var args = new BeforeSaveEventArgs();
            // Only an exception from a BeforeSave handler stops the save here. The platform also
            // stops it when a plug-in sets Cancel on the args.
            if (!Raise(p => (p as AbstractBillPlugIn)?.BeforeSave(args)))
            {
                return;
            }
            IOperationResult result = Kingdee.BOS.Contracts.ServiceFactory.GetSaveService(Context).Save(Context, BusinessInfo, new[] { Model.DataObject });
            foreach (var error in result.ValidationErrors)
            {
                ShowErrMessage(error.Message);
            }
            if (result.IsSuccess)
            {
                FormRuntime.Log.Add($"saved {OpenParameter.FormId} id={Model.GetPKValue()}");
            }
            DoneOperation(FormOperation.Operation_Save, "Save", result);
        }

        /// <summary>The Close operation: AfterDoOperation for Close, then the page closes.</summary>
        public void CloseOperation()
        {
            DoneOperation(FormOperation.Operation_Close, "Close", new OperationResult());
            Close();
        }

        private void DoneOperation(long operationId, string operation, IOperationResult result)
        {
            var args = new AfterDoOperationEventArgs
            {
                Operation = new FormOperationInfo { OperationId = operationId, Operation = operation },
                OperationResult = result
            };
            Raise(p => p.AfterDoOperation(args));
        }
    }

    public class ListView : DynamicFormView, IListView
    {
        internal ListView(FormShowParameter param, FormMetadata metadata, DynamicFormView parent, Action<FormResult> callback)
            : base(param, metadata, parent, callback)
        {
        }

        public ListSelectedRow CurrentSelectedRowInfo { get; private set; }

        public ListSelectedRowCollection SelectedRowsInfo { get; private set; } = new ListSelectedRowCollection();

        /// <summary>The rows: the stored objects of the form, audited ones only where a look-up shows approved rows (the filter of a shown list is recorded, not run).</summary>
        public List<DynamicObject> Rows => DataStore.Table(OpenParameter.FormId)
            .Where(r => OpenParameter.GetCustomParameter("IsShowApproved") as string != "True" || DataStore.IsAudited(r)).ToList();

        protected override void LoadData()
        {
        }

        public void Select(params string[] pks)
        {
            SelectedRowsInfo = new ListSelectedRowCollection();
            foreach (string pk in pks)
            {
                DynamicObject row = DataStore.Find(OpenParameter.FormId, pk);
                SelectedRowsInfo.Add(new ListSelectedRow(pk, Convert.ToString(row?["Name"] ?? row?["FName"])));
            }
            CurrentSelectedRowInfo = SelectedRowsInfo.FirstOrDefault();
        }

        public void DoubleClick(string pk)
        {
            Select(pk);
            Raise(p => (p as AbstractListPlugIn)?.ListRowDoubleClick(new ListRowDoubleClickArgs()));
        }

        /// <summary>A look-up list returns its selected rows and closes.</summary>
        public void ReturnSelected(params string[] pks)
        {
            Select(pks);
            ReturnToParentWindow(SelectedRowsInfo);
            Close();
        }
    }
}
