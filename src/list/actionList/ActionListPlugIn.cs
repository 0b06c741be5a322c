/*
 * Adds a "show references" toolbar action to the process action list. For the selected action it
 * opens the process definition list, filtered to definitions that have a process instance with at
 * least one activity instance using that action. With no selected row, or an empty key, only an
 * advice message is shown.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.IBPM.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    [Description("流程策略列表插件")]
    [HotUpdate]
    public class ActionListPlugIn : AbstractListPlugIn
    {
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);

            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbShowRef"))
            {
                this.ShowRefForm();
            }
        }

        private void ShowRefForm()
        {
            if (this.ListView.CurrentSelectedRowInfo == null
                || ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue))
            {
                this.View.ShowMessage(ResManager.LoadKDString("请从列表选中一个流程策略", "00227144000025894", SubSystemType.BOS), MessageBoxType.Advise);
                return;
            }

            string pkValue = this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue;
                
            // The subquery joins process instances to activity instances on FPROCINSTID and keeps
            // definitions whose activity FACTIONID equals the key. The WHERE on the joined table
            // drops instances without a matching activity. Single quotes are doubled, so a key
            // ab'c becomes 'ab''c'.
            string strWhere = string.Format(
                " FPROCDEFID IN (SELECT DISTINCT pinst.FPROCDEFID FROM  T_IBPM_PROCINST pinst LEFT JOIN  T_IBPM_ACTINST ainst ON ainst.FPROCINSTID = pinst.FPROCINSTID WHERE ainst.FACTIONID = '{0}')",
                pkValue.Replace("'", "''"));

            // Opens the "IBPM_ProcDef" form restricted by the built filter.
            PlugInHelper.ShowRefForm(this.View, "IBPM_ProcDef", strWhere);
        }
    }
}
