// The host's part: opens the IBPM forms on the stand-in platform and acts as the user, one command a line.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.IBPM.PlugIn.Helper;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Web;

/// <summary>
/// Reads commands from standard input after loading metadata, runs each against the current page
/// and prints what the runtime logged; _current is shared by every command and re-chosen after each
/// one by Follow.
/// </summary>
internal static class Program
{
    /// <summary>
    /// The page that commands act on; it is null until the first open, and it falls back to null
    /// when every page in its opener chain is closed, after which page commands fail and Main
    /// prints the error.
    /// </summary>
    private static DynamicFormView _current;

    private static int Main(string[] args)
    {
        // Loads the assembly that holds ActionHelper and enumerates its types before any metadata
        // is read; the returned array is discarded.
        typeof(ActionHelper).Assembly.GetTypes();
        MetadataStore.LoadDefault();
        // Metadata files named on the command line are loaded after the defaults, in argument
        // order.
        foreach (string file in args)
        {
            MetadataStore.LoadFile(file);
        }
        string line;
        // Runs until standard input ends, then exits with 0 no matter how many commands failed.
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines and lines whose first non-space character is # are skipped without echo.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            // The log position and the set of page ids are taken before the command, so only the
            // log entries it adds are printed and Follow can tell which pages it opened.
            int seen = FormRuntime.Log.Count;
            var before = new HashSet<string>(FormRuntime.Pages.Keys);
            try
            {
                Run(Split(line));
                // Follow runs only when the command succeeds, so a failed command leaves the
                // current page unchanged.
                Follow(before);
            }
            catch (Exception ex)
            {
                // A failure ends only this command; the loop goes on, and log entries written
                // before the failure are still printed below.
                Console.WriteLine("  failed: " + ex.Message);
            }
            foreach (string happened in FormRuntime.Log.Skip(seen))
            {
                Console.WriteLine("  " + happened);
            }
        }
        return 0;
    }

    /// <summary>
    /// Dispatches on the first token; a missing required argument raises IndexOutOfRangeException
    /// and a non-numeric row raises FormatException, both reported by Main as failed.
    /// </summary>
    private static void Run(string[] c)
    {
        // For optional arguments, arg gives null past the end and row gives -1, so "set F x" calls
        // SetValue with row -1 while "set F x 2" passes 2.
        string arg(int i) => i < c.Length ? c[i] : null;
        int row(int i) => i < c.Length ? int.Parse(c[i]) : -1;
        switch (c[0])
        {
            case "open":
                _current = FormRuntime.Open(ShowParameter(c));
                break;
            case "page":
                // Looks the token up first as a page id on the main page, then as a form id among
                // open pages ignoring case, taking the last match in Pages order.
                _current = (DynamicFormView)FormRuntime.MainPage.GetView(c[1])
                    ?? FormRuntime.Pages.Values.LastOrDefault(v => string.Equals(v.OpenParameter.FormId, c[1], StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException("no open page " + c[1]);
                break;
            case "set":
                // The value token "null" and a missing value both reach SetValue as null; any
                // other token is passed as a string.
                _current.SetValue(c[1], Value(arg(2)), row(3));
                break;
            case "newrow":
                _current.CreateNewEntryRow(c[1]);
                break;
            case "click":
                _current.ClickBarItem(c[1]);
                break;
            case "select":
                // Every token after the command goes to Select as one array, possibly empty;
                // List() fails when the current page is not a list.
                List().Select(c.Skip(1).ToArray());
                break;
            case "dblclick":
                List().DoubleClick(c[1]);
                break;
            case "tree":
                // Uses the first appearance whose control type is "tree"; if there is none, a null
                // key is passed on.
                string treeKey = _current.LayoutInfo.Appearances.FirstOrDefault(a => a.ControlType == "tree")?.Key;
                _current.ClickTreeNode(treeKey, c[1]);
                break;
            // Passes the current page's form id, the second token, and the third token or an empty
            // string.
            case "custom":
                ((IDynamicFormViewService)_current).CustomEvents(_current.OpenParameter.FormId, c[1], arg(2) ?? "");
                break;
            case "f7":
                _current.F7(c[1], row(2));
                break;
            case "update":
                _current.UpdateValue(c[1], Value(arg(2)));
                break;
            // Only a bill can save; on any other page the cast throws and the command is reported
            // as failed.
            case "save":
                ((BillView)_current).Save();
                break;
            case "close":
                if (_current is BillView bill)
                {
                    bill.CloseOperation();
                }
                else
                {
                    _current.Close();
                }
                break;
            case "return":
                // On a list, the tokens go to ReturnSelected; any other page returns its first
                // argument, or null, to the parent and then closes, so Follow moves to the opener.
                if (_current is ListView list)
                {
                    list.ReturnSelected(c.Skip(1).ToArray());
                }
                else
                {
                    _current.ReturnToParentWindow(arg(1));
                    _current.Close();
                }
                break;
            case "show":
                Show(_current);
                break;
            case "fixaction":
                // Runs FixActionCondition with the current page's first form plug-in and the
                // action id, then prints every T_IBPM_ACTION row with that FID before the
                // T_IBPM_ACTIONENTRY rows; First() fails on a page with no plug-ins.
                ActionHelper.FixActionCondition(_current.FormPlugIns.First(), c[1]);
                Console.WriteLine("  T_IBPM_ACTION / T_IBPM_ACTIONENTRY of " + c[1] + ":");
                foreach (var r in Kingdee.BOS.ServiceHelper.DBServiceHelper.ExecuteDynamicObject(null, "SELECT * FROM T_IBPM_ACTION WHERE FID = @FID", paramList: new Kingdee.BOS.SqlParam("@FID", Kingdee.BOS.KDDbType.String, c[1]))
                    .Concat(Kingdee.BOS.ServiceHelper.DBServiceHelper.ExecuteDynamicObject(null, "SELECT * FROM T_IBPM_ACTIONENTRY WHERE FID = @FID", paramList: new Kingdee.BOS.SqlParam("@FID", Kingdee.BOS.KDDbType.String, c[1]))))
                {
                    Console.WriteLine("    " + string.Join(" ", r.PropertyNames.Select(p => p + "=" + r[p])));
                }
                break;
            default:
                throw new InvalidOperationException("unknown command " + c[0]);
        }
    }

    /// <summary>The current page is the one a command last opened (not the pages it holds) unless `page` says; a closed page gives way to its opener.</summary>
    private static void Follow(HashSet<string> before)
    {
        // Of the pages added during the command, the one with the lowest Sequence becomes current:
        // if a bill got 7 and a page it opened got 8, the bill wins. With no new page, the current
        // one stays.
        DynamicFormView opened = FormRuntime.Pages.Values.Where(v => !before.Contains(v.PageId)).OrderBy(v => v.Sequence).FirstOrDefault();
        if (opened != null)
        {
            _current = opened;
        }
        // A closed page is replaced by its opener, repeatedly, until an open page or null is
        // reached.
        while (_current != null && _current.IsClosed)
        {
            _current = _current.ParentView;
        }
    }

    /// <summary>
    /// Builds the parameter from "open formId [mode] [key=value ...]"; the third token counts as
    /// the mode only if it has no '='. No mode gives a dynamic form, "list" gives a list and any
    /// other mode gives a bill.
    /// </summary>
    private static FormShowParameter ShowParameter(string[] c)
    {
        string mode = c.Length > 2 && !c[2].Contains("=") ? c[2] : null;
        FormShowParameter p = mode == "list"
            ? new ListShowParameter()
            : mode == null ? (FormShowParameter)new DynamicFormShowParameter() : new BillShowParameter();
        p.FormId = c[1];
        // Any bill mode other than "new" is read as the primary key to edit; "new" keeps the
        // default status.
        if (p is BillShowParameter bill && mode != "new")
        {
            bill.PKey = mode;
            bill.Status = OperationStatus.EDIT;
        }
        // Each token from the third on that contains '=' is split at its first '=', so "open F
        // 1001 a=b=c" opens bill 1001 for edit with a set to "b=c". A repeated key keeps its last
        // value, and tokens past the third without '=' are ignored.
        foreach (string kv in c.Skip(2).Where(x => x.Contains("=")))
        {
            int i = kv.IndexOf('=');
            p.CustomParams[kv.Substring(0, i)] = kv.Substring(i + 1);
        }
        return p;
    }

    private static ListView List() => _current as ListView ?? throw new InvalidOperationException("the current page is not a list");

    private static object Value(string text) => text == "null" ? null : text;

    /// <summary>Splits a command line at spaces; "double quotes" keep spaces in one argument, \" is a quote itself.</summary>
    private static string[] Split(string line)
    {
        var parts = new List<string>();
        var current = new System.Text.StringBuilder();
        bool quoted = false;
        string text = line.Trim();
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            // A backslash before a quote gives a literal quote, inside or outside quotes; other
            // backslashes are kept.
            if (ch == '\\' && i + 1 < text.Length && text[i + 1] == '"')
            {
                current.Append('"');
                i++;
            }
            else if (ch == '"')
            {
                // Quotes only toggle the mode and are not kept, so "a b" becomes one argument and
                // an unclosed quote runs to the end of the line; a pair of quotes with nothing
                // between yields no argument at all.
                quoted = !quoted;
            }
            else if (ch == ' ' && !quoted)
            {
                // Only spaces separate arguments, and runs of them add no empty arguments.
                if (current.Length > 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
            }
            else
            {
                current.Append(ch);
            }
        }
        if (current.Length > 0)
        {
            parts.Add(current.ToString());
        }
        return parts.ToArray();
    }

    /// <summary>
    /// Prints a header with page id, form id and, when present, opener, title and dialog result,
    /// then the page's data, controls, non-null session entries, actions and return data.
    /// </summary>
    private static void Show(DynamicFormView view)
    {
        Console.WriteLine($"  page {view.PageId} {view.OpenParameter.FormId}" + (view.ParentView == null ? "" : " opener=" + view.ParentView.PageId)
            + (view.Title == null ? "" : " title=" + view.Title) + (view.DialogResult == MessageBoxResult.None ? "" : " result=" + view.DialogResult));
        // Non-list pages print head fields one per line and every other entity as one line per
        // row, e.g. "FEntity[0] FQty=2 FNote=".
        if (view.BusinessInfo != null && !(view is ListView))
        {
            foreach (Entity entity in view.BusinessInfo.Entrys)
            {
                if (entity is HeadEntity)
                {
                    foreach (var field in entity.Fields)
                    {
                        Console.WriteLine($"  {field.Key} = {Text(view.Model.GetValue(field.Key))}");
                    }
                    continue;
                }
                int count = view.Model.GetEntryRowCount(entity.Key);
                for (int i = 0; i < count; i++)
                {
                    Console.WriteLine($"  {entity.Key}[{i}] " + string.Join(" ", entity.Fields.Select(f => f.Key + "=" + Text(view.Model.GetValue(f.Key, i)))));
                }
            }
        }
        if (view is ListView list)
        {
            foreach (DynamicObject r in list.Rows)
            {
                Console.WriteLine("  row " + string.Join(" ", r.PropertyNames.Select(p => p + "=" + Text(r[p]))));
            }
        }
        foreach (Control control in view.Controls.Values)
        {
            Console.WriteLine("  control " + Describe(control));
        }
        foreach (var s in view.Session.Where(s => s.Value != null))
        {
            Console.WriteLine($"  session {s.Key} = {Text(s.Value)}");
        }
        foreach (string action in view.Actions)
        {
            Console.WriteLine("  action " + action);
        }
        if (view.ReturnData != null)
        {
            Console.WriteLine("  return " + Text(view.ReturnData));
        }
    }

    /// <summary>
    /// Always gives the key and flags, adds value, properties and calls when present, then appends
    /// extras for the control types below.
    /// </summary>
    private static string Describe(Control c)
    {
        string text = $"{c.Key} visible={c.Visible} enabled={c.Enabled}";
        if (c.Value != null) text += " value=" + Text(c.Value);
        if (c.Properties.Count > 0) text += " props=" + KDObjectConverter.SerializeObject(c.Properties);
        if (c.Actions.Count > 0) text += " calls=" + string.Join(";", c.Actions);
        switch (c)
        {
            case TreeView t:
                if (t.Nodes != null) text += " nodes=" + KDObjectConverter.SerializeObject(t.Nodes);
                if (t.RootNode != null) text += " root=" + KDObjectConverter.SerializeObject(t.RootNode);
                if (t.RefreshedNodes.Count > 0) text += " refreshed=" + string.Join(",", t.RefreshedNodes.Values.Select(n => n.text));
                if (t.SelectedNodeId != null) text += " selected=" + t.SelectedNodeId;
                break;
            case TabControl tab:
                text += " index=" + tab.SelectedIndex;
                break;
            case ComboFieldEditor combo:
                text += " items=" + string.Join(",", combo.ComboItems.Select(i => i.Value + ":" + i.Caption));
                break;
            case PrivateComboFieldEditor combo:
                text += " items=" + string.Join(",", combo.ComboItems.Select(i => i.Value + ":" + i.Caption));
                break;
            case WorkflowDynamicText dt:
                text += " data=" + KDObjectConverter.SerializeObject(dt.PropertyData);
                break;
            case FilterGrid g:
                text += " compareTypes=" + KDObjectConverter.SerializeObject(g.CompareTypes) + " fields=" + KDObjectConverter.SerializeObject(g.FilterFields)
                    + " entities=" + g.SelectEntities + (g.FilterRows == null ? "" : " rows=" + KDObjectConverter.SerializeObject(g.FilterRows));
                break;
        }
        return text;
    }

    /// <summary>
    /// Null prints as empty, a data object as {Id Name} falling back to FName when Name is null,
    /// and strings and locale values as text. Primitives use ToString, while anything else,
    /// including decimal and DateTime, is serialized to JSON.
    /// </summary>
    private static string Text(object value)
    {
        switch (value)
        {
            case null:
                return "";
            case DynamicObject o:
                return $"{{{o["Id"]} {o["Name"] ?? o["FName"]}}}";
            case string s:
                return s;
            case Kingdee.BOS.LocaleValue l:
                return l.ToString();
            default:
                return value.GetType().IsPrimitive ? value.ToString() : KDObjectConverter.SerializeObject(value);
        }
    }
}
