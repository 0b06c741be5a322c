/*
 * Hosts a child form (IBPM_SrvParamMessageDef) inside the FPanelParticipant panel and carries the
 * message definition between it and the bill's FMessageDef field. The child is rebuilt after data
 * binding and each time FFormId changes, and each rebuild passes it the chosen form id and the
 * current FMessageDef text. Before saving, the plug-in raises a custom Save event on the child,
 * then takes the value left in the view session under the IBPM_SessionName_MessageDef key, removes
 * it and writes it into FMessageDef. _messagePageId is the only link to the live child view.
 */
using Kingdee.BOS.Core.Base.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    [Description("智能业务消息定义编辑")]
    [HotUpdate]
    public class MessageDefBillPlugIn : AbstractBasePlugIn
    {
        /// <summary>
        /// Session key that GetMessageDef reads and clears after the child form has been sent the
        /// Save event.
        /// </summary>
        private const string SessionName_MessageDef = "IBPM_SessionName_MessageDef";
        /// <summary>
        /// Page id of the child form now embedded; null until the first show, and replaced with a
        /// new GUID on each rebuild.
        /// </summary>
        private string _messagePageId;

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            string billFormId = ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(this.Model, "FFormId"));
            string input = ObjectUtils.Object2String(this.Model.GetValue("FMessageDef"));
            ShowFormSendMessageServiceParam(billFormId, input);
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Only a change of the form field rebuilds the child, so edits to other fields leave
            // the embedded form in place.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FFormId"))
            {
                string billFormId = ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(this.Model, "FFormId"));
                string input = ObjectUtils.Object2String(this.Model.GetValue("FMessageDef"));
                ShowFormSendMessageServiceParam(billFormId, input);
            }
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // With no child page (a blank id, or the page is no longer found), FMessageDef is left
            // as it is.
            IDynamicFormView participantView = ObjectUtils.IsNullOrEmptyOrWhiteSpace(_messagePageId) ? null : View.GetView(_messagePageId);
            if (participantView != null)
            {
                (participantView as IDynamicFormViewService).CustomEvents(View.PageId, "Save", "");
                // Runs after the custom Save event, so the session read sees whatever that event
                // left under the key.
                this.Model.SetValue("FMessageDef", GetMessageDef());
            }
            base.BeforeSave(e);
        }

        /// <summary>
        /// 显示服务参数
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="inputData"></param>
        private void ShowFormSendMessageServiceParam(string formId, string inputData)
        {
            // The old child is closed, and the close is pushed to the client, before a new one is
            // opened into the same panel.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(_messagePageId))
            {
                IDynamicFormView oldPageView = View.GetView(_messagePageId);
                if (oldPageView != null)
                {
                    oldPageView.Close();
                    View.SendDynamicFormAction(oldPageView);
                }
            }

            // A fresh GUID per rebuild keeps the new page id distinct from the closed one.
            _messagePageId = Guid.NewGuid().ToString();
            DynamicFormShowParameter shp = new DynamicFormShowParameter();
            shp.FormId = "IBPM_SrvParamMessageDef";
            shp.PageId = _messagePageId;
            shp.OpenStyle.ShowType = ShowType.InContainer;
            shp.OpenStyle.TagetKey = "FPanelParticipant";
            shp.CustomParams.Add("HideMenu", "true");
            shp.CustomParams.Add("BillFormId", formId);
            shp.CustomParams.Add("ServicePara", inputData);
            View.ShowForm(shp);
        }

        private string GetMessageDef()
        {
            object messageDef = null;
            View.Session.TryGetValue(SessionName_MessageDef, out messageDef);
            // Clearing and removing the entry means a later save without a new value reads null
            // rather than the previous definition.
            View.Session[SessionName_MessageDef] = null;
            View.Session.Remove(SessionName_MessageDef);

            return ObjectUtils.Object2String(messageDef);
        }
    }
}
