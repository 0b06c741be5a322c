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
        private const string AssisEntryProcInstId = "FPanelProcInst";
        private const string AssisEntryLogId = "FPanelLog";
        private Dictionary<string, string> dicBillPageId;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            this.dicBillPageId = new Dictionary<string, string>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);
            this.ShowProcForm("IBPM_PMProcInstFrame", "FPanelProcInst", false);
        }

        public override void AfterBindData(EventArgs e)
        {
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
            if (nodeId == null)
                return;
            switch (nodeId.Length)
            {
                case 14:
                    if (!(nodeId == "FPanelProcInst"))
                        break;
                    this.ShowProcForm("IBPM_PMProcInstFrame", "FPanelProcInst", false);
                    this.View.GetControl("FPanelProcInst").Visible = true;
                    this.View.GetControl("FPanelLog").Visible = false;
                    break;
                case 9:
                    if (!(nodeId == "FPanelLog"))
                        break;
                    this.ShowProcForm("IBPM_Log", "FPanelLog");
                    this.View.GetControl("FPanelProcInst").Visible = false;
                    this.View.GetControl("FPanelLog").Visible = true;
                    break;
            }
        }

        public override void BeforeClosed(BeforeClosedEventArgs e)
        {
            foreach (KeyValuePair<string, string> keyValuePair in this.dicBillPageId)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)keyValuePair.Value))
                {
                    IDynamicFormView view = this.View.GetView(keyValuePair.Value);
                    if (view != null)
                        view.Close();
                }
            }
        }

        private List<TreeNode> InitTreeData()
        {
            return new List<TreeNode>()
      {
        new TreeNode() { id = AssisEntryProcInstId, text = ResManager.LoadKDString("流程实例", "002406030017782", SubSystemType.WF, new object[0]), children = new List<TreeNode>() },
        new TreeNode()
        {
          id = "FPanelLog",
          text = ResManager.LoadKDString("流程日志", "002406030035598", SubSystemType.WF, new object[0]),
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
            if (this.dicBillPageId.ContainsKey(targetKey))
                return;
            DynamicFormShowParameter formShowParameter = isListForm ? (DynamicFormShowParameter)new ListShowParameter() : new DynamicFormShowParameter();
            formShowParameter.FormId = formId;
            formShowParameter.PageId = Guid.NewGuid().ToString();
            formShowParameter.OpenStyle.TagetKey = targetKey;
            formShowParameter.OpenStyle.ShowType = ShowType.InContainer;
            this.dicBillPageId[targetKey] = formShowParameter.PageId;
            if (dicParam != null)
            {
                foreach (string key in dicParam.Keys)
                    formShowParameter.CustomParams.Add(key, dicParam[key]);
            }
            this.View.ShowForm((FormShowParameter)formShowParameter);
        }
    }
}
