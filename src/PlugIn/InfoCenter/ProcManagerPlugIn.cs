/*
 * Process-management container with a two-entry tree: process instances and process log. Each
 * entry is backed by a child form shown in a panel whose key equals the tree node id. OnInitialize
 * opens the instance frame at once. TreeNodeClick switches on the clicked node id to open the
 * matching child form on its first click and to toggle which panel is visible. ShowProcForm
 * records each child's page id per panel key, which both stops repeated clicks from reopening a
 * form and lets BeforeClosed close every child it opened.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugIn.InfoCenter
{
    [System.ComponentModel.Description("流程管理中心-容器插件"), HotUpdate]
    public class ProcManagerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Used both as a panel key and as a tree node id. Sharing the value is what lets
        /// TreeNodeClick match a clicked node to its panel.
        /// </summary>
        private const string AssisEntryProcInstId = "FPanelProcInst";
        private const string AssisEntryLogId = "FPanelLog";
        /// <summary>
        /// Panel key to child page id, compared case-insensitively; filled only by ShowProcForm.
        /// </summary>
        private Dictionary<string, string> dicBillPageId;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // Must exist before the first ShowProcForm call, which reads it.
            this.dicBillPageId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Passing false opens the frame as a plain dynamic form rather than a list.
            this.ShowProcForm("IBPM_PMProcInstFrame", AssisEntryProcInstId, false);
        }

        public override void AfterBindData(EventArgs e)
        {
            // Starts with the instance panel shown and the log panel hidden, matching the only
            // child opened in OnInitialize.
            this.View.GetControl(AssisEntryProcInstId).Visible = true;
            this.View.GetControl(AssisEntryLogId).Visible = false;
        }

        public override List<TreeNode> GetTreeViewData(TreeNodeArgs treeNodeArgs)
        {
            return this.InitTreeData();
        }

        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);
            string nodeId = e.NodeId;
            // A null id changes nothing; an id matching neither panel key also falls through the
            // switch unchanged.
            if (nodeId == null)
                return;
            switch (nodeId)
            {
                case AssisEntryProcInstId:
                    // The frame was already opened in OnInitialize, so this call returns early and
                    // only the visibility toggle below takes effect.
                    this.ShowProcForm("IBPM_PMProcInstFrame", AssisEntryProcInstId, false);
                    this.View.GetControl(AssisEntryProcInstId).Visible = true;
                    this.View.GetControl(AssisEntryLogId).Visible = false;
                    break;
                case AssisEntryLogId:
                    // The log opens with the default isListForm, so as a list, and only on the
                    // first click on this node; later clicks just toggle visibility.
                    this.ShowProcForm("IBPM_Log", AssisEntryLogId);
                    this.View.GetControl(AssisEntryProcInstId).Visible = false;
                    this.View.GetControl(AssisEntryLogId).Visible = true;
                    break;
            }
        }

        public override void BeforeClosed(BeforeClosedEventArgs e)
        {
            foreach (KeyValuePair<string, string> keyValuePair in this.dicBillPageId)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(keyValuePair.Value))
                {
                    IDynamicFormView view = this.View.GetView(keyValuePair.Value);
                    if (view != null)
                        view.Close();
                }
            }
        }

        /// <summary>
        /// Both nodes are leaves with empty child lists, and their captions come from the resource
        /// manager. Their ids are the panel keys handled in TreeNodeClick.
        /// </summary>
        private List<TreeNode> InitTreeData()
        {
            return new List<TreeNode>()
      {
        new TreeNode() { id = AssisEntryProcInstId, text = ResManager.LoadKDString("流程实例", "002406030017782", SubSystemType.WF), children = new List<TreeNode>() },
        new TreeNode()
        {
          id = AssisEntryLogId,
          text = ResManager.LoadKDString("流程日志", "002406030035598", SubSystemType.WF),
          children = new List<TreeNode>()
        }
      };
        }

        private void ShowProcForm(
          string formId,
          string targetKey,
          bool isListForm = true,
          Dictionary<string, string> dicParam = null)
        {
            // A panel that already holds a recorded page id is not opened again.
            if (this.dicBillPageId.ContainsKey(targetKey))
                return;
            DynamicFormShowParameter formShowParameter = isListForm ? new ListShowParameter() : new DynamicFormShowParameter();
            formShowParameter.FormId = formId;
            formShowParameter.PageId = Guid.NewGuid().ToString();
            formShowParameter.OpenStyle.TagetKey = targetKey;
            formShowParameter.OpenStyle.ShowType = ShowType.InContainer;
            // Recorded before ShowForm, so BeforeClosed can look the child up by this id.
            this.dicBillPageId[targetKey] = formShowParameter.PageId;
            if (dicParam != null)
            {
                foreach (string key in dicParam.Keys)
                    formShowParameter.CustomParams.Add(key, dicParam[key]);
            }
            this.View.ShowForm(formShowParameter);
        }
    }
}
