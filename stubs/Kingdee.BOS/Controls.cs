// Stand-in for the Kingdee BOS Cloud platform: the controls of a page (Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel).
// Each control records what the plug-ins did to it, as the web client would show it.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    public class Control
    {
        public string Key { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public object Value { get; private set; }

        /// <summary>Client properties and method calls, in order.</summary>
        public List<string> Actions { get; } = new List<string>();

        public JSONObject Properties { get; } = new JSONObject();

        /// <summary>
        /// Only stores the value on this object; nothing is sent to a page, unlike the platform,
        /// whose controls pass the value on to the web client.
        /// </summary>
        public void SetValue(object value) => Value = value;

        /// <summary>
        /// Only writes the property into Properties, where a later write to the same name replaces
        /// the earlier one; the platform sends it to the web client instead.
        /// </summary>
        public void SetCustomPropertyValue(string name, object value) => Properties[name] = value;

        /// <summary>
        /// Only appends the call as text to Actions: method "m" with arguments 1 and 2 gives
        /// "m(1,2)".
        /// </summary>
        public void InvokeControlMethod(string method, params object[] args) => Actions.Add(method + "(" + string.Join(",", args) + ")");
    }

    public class BarItemControl : Control
    {
    }

    public class TabControl : Control
    {
        public int SelectedIndex { get; set; }
    }

    public class TreeView : Control
    {
        public TreeNode RootNode { get; private set; }

        public bool RootVisible { get; private set; } = true;

        public bool Expanded { get; private set; }

        public string SelectedNodeId { get; private set; }

        public Dictionary<string, TreeNode> RefreshedNodes { get; } = new Dictionary<string, TreeNode>();

        public void SetRootNode(TreeNode node) => RootNode = node;

        public void SetRootVisible(bool visible) => RootVisible = visible;

        public void SetExpanded(bool expanded) => Expanded = expanded;

        public void Select(string nodeId) => SelectedNodeId = nodeId;

        /// <summary>
        /// Only records the node under its id, so a second refresh of the same id replaces the
        /// first.
        /// </summary>
        public void RefreshNode(string nodeId, TreeNode node) => RefreshedNodes[nodeId] = node;

        /// <summary>The nodes that the form's GetTreeViewData gave for this tree.</summary>
        public List<TreeNode> Nodes { get; set; }
    }

    public class ComboFieldEditor : Control
    {
        public List<EnumItem> ComboItems { get; } = new List<EnumItem>();

        public void SetComboItems(List<EnumItem> items)
        {
            ComboItems.Clear();
            ComboItems.AddRange(items);
        }
    }

    public class PrivateComboFieldEditor : Control
    {
        public List<PrivateEnumItem> ComboItems { get; } = new List<PrivateEnumItem>();

        public void SetComboItems(List<PrivateEnumItem> items)
        {
            ComboItems.Clear();
            ComboItems.AddRange(items);
        }
    }

    /// <summary>The dynamic-text editor of the workflow messages: its variables, as [type, text, key name, key] rows.</summary>
    public class WorkflowDynamicText : Control
    {
        public object PropertyData { get; private set; }

        public void SetPropertyData(object data) => PropertyData = data;
    }

    public class FilterGrid : Control
    {
        public object CompareTypes { get; private set; }

        public object LogicData { get; private set; }

        public object FilterFields { get; private set; }

        public string SelectEntities { get; private set; }

        public object FilterRows { get; private set; }

        public void SetCompareTypes(object compareTypes) => CompareTypes = compareTypes;

        public void SetLogicData(object logicData) => LogicData = logicData;

        public void SetFilterFields(object fields) => FilterFields = fields;

        public void SetSelectEntities(string entities) => SelectEntities = entities;

        public void SetFilterRows(object rows) => FilterRows = rows;
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    public class PrivateEnumItem
    {
        public string Id { get; set; }

        public string Value { get; set; }

        public LocaleValue Caption { get; set; }
    }
}
