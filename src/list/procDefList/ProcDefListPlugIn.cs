/*
 * Handles the process design center list. Toolbar buttons open a new definition form, the designer
 * editor, the publisher or a list of referenced actions, and double-clicking a row opens that
 * definition read-only in a modal window. Edit, publish and show-references need a selected row
 * with a non-empty key and show an advice message otherwise. "tbEditInfo" does nothing. After a
 * new definition is saved, ProcDefBillPlugIn opens the designer editor for it.
 */
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.IBPM.ServiceHelper;
using Kingdee.BOS.IBPM.Model.Runtime;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    using Core = Kingdee.BOS.Core;
    [Description("流程设计中心")]
    [HotUpdate]
    public class ProcDefListPlugIn : AbstractListPlugIn
    {
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);

            // Button keys are compared ignoring case; a key matching no branch only runs the base
            // handler.
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbNew"))
            {
                this.ShowNewProcessWindow();
                return;
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbEdit"))
            {
                this.ShowProcessDesignerEditor();
                return;
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbEditInfo"))
            {
                // 设计模板暂时不展示
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbPublish"))
            {
                this.Publish();
                return;
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbShowRef"))
            {
                this.ShowRefForm();
            }
        }



        #region 单据界面打开

        public override void ListRowDoubleClick(ListRowDoubleClickArgs e)
        {
            base.ListRowDoubleClick(e);

            // Cancels the default open so only the form shown below appears.
            e.Cancel = true;
            // Only the presence of a selected row is checked here, not whether its key is empty.
            if (this.ListView == null || this.ListView.CurrentSelectedRowInfo == null)
            {
                return;
            }

            string pkValue = this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue;

            var sp = new BillShowParameter
            {
                FormId = "IBPM_ProcDef",
                // 目前新建，会导致列表中新的数据不刷新（缓存释放的问题）
                Status = Core.Metadata.OperationStatus.VIEW,
                PKey = pkValue
            };
            // Modal, like the new-definition window.
            sp.OpenStyle.ShowType = ShowType.Modal;
            this.View.ShowForm(sp);
        }




        /// <summary>
        /// 新的流程模板
        /// </summary>
        private void ShowNewProcessWindow()
        {
            // Opens an empty definition form in add-new status; its saving and redirect to the
            // designer happen in ProcDefBillPlugIn.
            var sp = new BillShowParameter
            {
                FormId = "IBPM_ProcDef",
                Status = Core.Metadata.OperationStatus.ADDNEW
            };
            sp.OpenStyle.ShowType = ShowType.Modal;
            this.View.ShowForm(sp);
        }
        #endregion


        /// <summary>
        /// 编辑模板
        /// </summary>
        private void ShowProcessDesignerEditor()
        {
            if (this.ListView.CurrentSelectedRowInfo == null
                || ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue))
            {
                this.View.ShowMessage(
                    ResManager.LoadKDString("请从列表选中一个流程", "002406030017725", SubSystemType.BOS),
                    MessageBoxType.Advise);
                return;
            }


            string pkValue = this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue;


            // A sub business info holding only FName keeps the load below to the display name
            // field.
            BusinessInfo bizInfo = this.View.BillBusinessInfo.GetSubBusinessInfo(new List<string>
            {
                "FName"
            });

            // Loads the selected definition by key just to get the name shown in the editor.
            var displayNameObject = BusinessDataServiceHelper.LoadSingle(
                this.Context,
                pkValue,
                bizInfo.GetDynamicObjectType());

            PlugInHelper.ShowProcessDesignerEditor(
                this.View,
                pkValue,
                ObjectUtils.Object2String(displayNameObject["FName"]));
        }



        /// <summary>
        /// 发布
        /// </summary>
        private void Publish()
        {
            if (this.ListView.CurrentSelectedRowInfo == null
                || ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue))
            {
                this.View.ShowMessage(
                    ResManager.LoadKDString("请从列表选中一个流程", "002406030017725", SubSystemType.BOS),
                    MessageBoxType.Advise);
                return;
            }

            // The publisher opens in add-new status without a ShowType set here, receiving the
            // definition key as the "procDefId" custom parameter.
            var sp = new BillShowParameter
            {
                FormId = "IBPM_Publisher",
                Status = Core.Metadata.OperationStatus.ADDNEW
            };
            string pkValue = this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue;

            sp.CustomParams.Add("procDefId", pkValue);
            this.View.ShowForm(sp);
        }

        private void ShowRefForm()
        {
            if (this.ListView.CurrentSelectedRowInfo == null
                || ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue))
            {
                this.View.ShowMessage(ResManager.LoadKDString("请从列表选中一个流程", "002406030017725", SubSystemType.BOS), MessageBoxType.Advise);
                return;
            }

            string pkValue = this.ListView.CurrentSelectedRowInfo.PrimaryKeyValue;
            // The reverse of the action list's filter: it lists the distinct action ids used by
            // activity instances of processes of this definition. Single quotes in the key are
            // doubled.
            string strWhere = string.Format(" FID IN " +
                "(select DISTINCT ainst.FACTIONID FROM T_IBPM_ACTINST ainst " +
                "left join T_IBPM_PROCINST pinst on pinst.FPROCINSTID = ainst.FPROCINSTID " +
                "where pinst.FPROCDEFID = '{0}')",
                pkValue.Replace("'", "''"));

            // Opens the "IBPM_Action" form restricted by the built filter.
            PlugInHelper.ShowRefForm(this.View, "IBPM_Action", strWhere);
        }
    }
}
