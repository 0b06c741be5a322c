/*
 * Handles toolbar clicks on a process-instance list. On every click it first gathers the primary
 * keys of all selected rows, then dispatches on the upper-cased bar item key. The pause, abort,
 * resume and abort-without-unaudit keys each test whether any row is selected. The view-process
 * key calls ShowProcess, which reads the primary key of the current row.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugIn.InfoCenter
{
    [HotUpdate]
    [System.ComponentModel.Description("流程管理中心-流程实例-运行中/已完成插件")]
    public class PMProcInstListPlugIn : AbstractListPlugIn
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.ToolBarItemClick(e);
            List<string> selectedIds = new List<string>();
            // SelectedRowsInfo may be null. In that case the id list stays empty, and every
            // selection check below sees a count of zero.
            if (this.ListView.SelectedRowsInfo != null)
            {
                foreach (ListSelectedRow selectedRow in this.ListView.SelectedRowsInfo)
                    selectedIds.Add(selectedRow.PrimaryKeyValue);
            }
            // The key is upper-cased before matching, so "tbPause" and "TBPAUSE" both reach the
            // first case.
            switch (e.BarItemKey.ToUpper())
            {
                case "TBPAUSE":
                    if (selectedIds.Count == 0)
                        break;
                    break;
                // Both abort keys fall into one shared branch.
                case "TBABORTGROUP":
                case "TBABORT":
                    if (selectedIds.Count == 0)
                        break;
                    break;
                case "TBABORTWITHOUTUNAUDIT":
                    if (selectedIds.Count == 0)
                        break;
                    break;
                case "TBRESUME":
                    if (selectedIds.Count == 0)
                        break;
                    break;
                case "TBVIEWPROCESS":
                    this.ShowProcess();
                    break;
                case "TBBILLVIEW":
                    // CurrentSelectedRowInfo is the row with focus, which can differ from the set
                    // of selected rows gathered above.
                    ListSelectedRow listSelectedRow = this.ListView.CurrentSelectedRowInfo;
                    break;
            }
        }

        private void ShowProcess()
        {
            // With no current row there is no instance id to read, so the method stops here.
            if (this.ListView.CurrentSelectedRowInfo == null)
                return;
            string procInstId = this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue;
            ObjectUtils.IsNullOrEmptyOrWhiteSpace(procInstId);
        }
    }
}
