/*
 * Hosts the running and completed process-instance lists, each inside its own panel of this
 * container form, and closes them when the container closes. OnInitialize creates the page-id map
 * and then opens both lists through ShowProcForm. ShowProcForm records each child's generated page
 * id under its panel key. BeforeClosed walks that map to close every child view the platform still
 * returns. AfterBindData switches the tab control to its second tab when the status field equals
 * 1.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugIn.InfoCenter
{
    [System.ComponentModel.Description("流程管理中心-流程实例-容器插件"), HotUpdate]
    public class PMProcInstFrame : AbstractDynamicFormPlugIn
    {
        private const string FPanelProcInstRunning = "FPanelProcInstRunning";
        private const string FPanelProcInstCompleted = "FPanelProcInstCompleted";
        /// <summary>
        /// Maps a target panel key to the page id of the form opened in it. Keys compare
        /// case-insensitively, so "fpanelprocinstrunning" and "FPanelProcInstRunning" name the same
        /// panel.
        /// </summary>
        private Dictionary<string, string> dicBillPageId;
        private int _status;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // Created here, before the ShowProcForm calls below, because ShowProcForm reads the
            // map on its first line.
            this.dicBillPageId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (this._status == 1)
            {
                this.ShowProcForm("IBPM_PMProcInst", FPanelProcInstRunning);
                this.ShowProcForm("IBPM_PMProcInstEnd", FPanelProcInstCompleted);
            }
            else
            {
                this.ShowProcForm("IBPM_PMProcInst", FPanelProcInstRunning);
                this.ShowProcForm("IBPM_PMProcInstEnd", FPanelProcInstCompleted);
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            if (this._status != 1)
                return;
            // SelectedIndex counts from zero, so 1 selects the second tab.
            this.View.GetControl<TabControl>("FTab").SelectedIndex = 1;
        }

        public override void BeforeClosed(BeforeClosedEventArgs e)
        {
            // Entries with a blank page id are skipped, and a page id for which GetView returns
            // null is ignored rather than closed.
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

        private void ShowProcForm(
          string formId,
          string targetKey,
          bool isListForm = true,
          Dictionary<string, string> dicParam = null)
        {
            // A panel that already has a page id recorded is left alone, so a second call with the
            // same key opens nothing.
            if (this.dicBillPageId.ContainsKey(targetKey))
                return;
            // With the default isListForm of true, the parameter is a ListShowParameter, so the
            // child opens as a list form.
            DynamicFormShowParameter formShowParameter = isListForm ? new ListShowParameter() : new DynamicFormShowParameter();
            formShowParameter.FormId = formId;
            formShowParameter.PageId = Guid.NewGuid().ToString();
            formShowParameter.OpenStyle.TagetKey = targetKey;
            formShowParameter.OpenStyle.ShowType = ShowType.InContainer;
            // The id is recorded before ShowForm runs. It is the only handle BeforeClosed has for
            // finding and closing this child later.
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
