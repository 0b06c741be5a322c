/*
 * Edits the parameters of a message-definition service: title, content, three channel check boxes
 * and a set of receivers. On initialize, the bill form id from the open parameters is used to load
 * that form's dynamic text variables into the title and content editors, and before binding the
 * same id is written to FFormId. After binding, a participant designer form is embedded in the
 * FTabParticipant tab. Receivers pass through this view's session. SetServiceParaData stores
 * deserialized members under a session key. GetServiceParaData fires a Save event at the designer,
 * then takes and clears the members under that key and serializes them to Base64.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.IBPM.Core;
using Kingdee.BOS.IBPM.Model;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.IBPM.ServiceHelper;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    /// <summary>
    /// 消息定义，服务参数插件
    /// </summary>
    [HotUpdate]
    [System.ComponentModel.Description("智能业务服务参数_消息定义插件")]
    public class MessageDefServiceParamPlugIn : ServiceParamBasePlugIn
    {
        /// <summary>
        /// Session key for the receiver member list. SetServiceParaData writes it, and GetMembers
        /// reads and removes it.
        /// </summary>
        private const string SessionName_Members = "IBPM_SessionName_Members";
        /// <summary>
        /// Bill form id taken from the "BillFormId" open parameter. When it is blank, no dynamic
        /// text is loaded and FFormId is not set.
        /// </summary>
        private string _formId;
        /// <summary>
        /// Page id of the embedded participant designer. It stays null until
        /// ShowFormParticipantDesigner runs in AfterBindData, and while it is null
        /// GetServiceParaData writes no receivers.
        /// </summary>
        private string _participantPageId;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            this._formId = ObjectUtils.Object2String(this.View.OpenParameter.GetCustomParameter("BillFormId"));
            // A blank id or form metadata that cannot be found leaves the text editors without
            // variable lists.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._formId))
                return;

            FormMetadata formMetadata = FormMetaDataCache.GetCachedFormMetaData(this.Context, this._formId);
            if (formMetadata == null)
                return;

            this.InitDynamicTextData(formMetadata.BusinessInfo);
        }

        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._formId))
                return;
            // Runs before binding so the field already holds the bill form when the form is
            // displayed.
            this.Model.SetValue("FFormId", this._formId);
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Menu hiding runs first, and then the designer is embedded, which sets
            // _participantPageId for later reads.
            this.HideMainMenu();
            this.ShowFormParticipantDesigner();
        }

        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);
            // Reacts only to a "Save" event, compared case-insensitively, and only when a parent
            // view exists to receive the result.
            if (!StringUtils.EqualsIgnoreCase(e.EventName, "Save") || this.View.ParentFormView == null)
                return;
            // Whatever GetServiceParam returns is handed to the parent view under its own session
            // key.
            this.View.ParentFormView.Session["IBPM_SessionName_MessageDef"] = this.GetServiceParam();
        }

        public override JSONObject GetServiceParaData()
        {
            JSONObject jsonObject = new JSONObject();
            // FFormId is stored as the basedata id that PlugInHelper extracts, not as the field's
            // object value.
            jsonObject.Put("FormId", PlugInHelper.GetBasedataFieldId(this.Model, "FFormId"));
            jsonObject.Put("Title", this.Model.GetValue("FTitle"));
            jsonObject.Put("Content", this.Model.GetValue("FContent"));
            jsonObject.Put("ChkEmail", this.Model.GetValue("FChkEmail"));
            jsonObject.Put("ChkSMS", this.Model.GetValue("FChkSMS"));
            jsonObject.Put("ChkMobile", this.Model.GetValue("FChkMobile"));
            MemberCollection memberCollection = new MemberCollection();
            // A blank page id skips the lookup, and a lookup that returns null also means no
            // receivers are collected.
            IDynamicFormView view = ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._participantPageId) ? null : this.View.GetView(this._participantPageId);
            if (view != null)
            {
                IDynamicFormViewService dynamicFormViewService = (IDynamicFormViewService)view;
                string pageId = this.View.PageId;
                // The designer gets this view's page id and an empty argument. The session read on
                // the next line happens after this call returns.
                dynamicFormViewService.CustomEvents(pageId, "Save", "");
                memberCollection.Members = this.GetMembers();
            }
            // An empty or unassigned member list gives an empty Receivers string rather than a
            // serialized empty collection.
            string receivers = ListUtils.IsEmpty(memberCollection.Members) ? string.Empty : new IBPMSerializer().SerializeToBase64(memberCollection);
            jsonObject.Put("Receivers", receivers);
            return jsonObject;
        }

        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

        public override void SetServiceParaData(JSONObject jsonObj)
        {
            // Missing keys fall back to their defaults: empty strings for text and false for the
            // check boxes.
            jsonObj.TryGetValue<string>("Title", string.Empty, out string title);
            jsonObj.TryGetValue<string>("Content", string.Empty, out string content);
            jsonObj.TryGetValue<bool>("ChkEmail", false, out bool chkEmail);
            jsonObj.TryGetValue<bool>("ChkSMS", false, out bool chkSms);
            jsonObj.TryGetValue<bool>("ChkMobile", false, out bool chkMobile);
            jsonObj.TryGetValue<string>("Receivers", string.Empty, out string receivers);
            // A blank Receivers value yields a null collection, which puts null into the session
            // entry below.
            MemberCollection memberCollection = ObjectUtils.IsNullOrEmptyOrWhiteSpace(receivers) ? null : new IBPMSerializer().DeserializeFromBase64<MemberCollection>(receivers);
            this.Model.SetValue("FTitle", title);
            this.Model.SetValue("FContent", content);
            this.Model.SetValue("FChkEmail", chkEmail);
            this.Model.SetValue("FChkSMS", chkSms);
            this.Model.SetValue("FChkMobile", chkMobile);
            // Placed under the shared session key, where GetMembers later reads it.
            this.View.Session[SessionName_Members] = memberCollection == null ? null : memberCollection.Members;
        }

        private void ShowFormParticipantDesigner()
        {
            // Each call generates a fresh id, replacing any earlier one, so GetServiceParaData
            // always addresses the latest designer.
            this._participantPageId = Guid.NewGuid().ToString();
            DynamicFormShowParameter formShowParameter = new DynamicFormShowParameter();
            formShowParameter.FormId = "IBPM_D_Participant";
            formShowParameter.PageId = this._participantPageId;
            formShowParameter.Caption = ResManager.LoadKDString("接收人", "00222901030038961", SubSystemType.WF);
            formShowParameter.OpenStyle.ShowType = ShowType.InContainer;
            formShowParameter.OpenStyle.TagetKey = "FTabParticipant";
            this.View.ShowForm(formShowParameter);
        }

        private List<IMember> GetMembers()
        {
            object members = null;
            // members stays null when the key is absent. The entry is then nulled and removed so
            // that a later call starts empty. A stored value that is not a List<IMember> comes
            // back as null.
            this.View.Session.TryGetValue(SessionName_Members, out members);
            this.View.Session[SessionName_Members] = null;
            this.View.Session.Remove(SessionName_Members);
            return members as List<IMember>;
        }

        public void InitDynamicTextData(BusinessInfo billBiz)
        {
            DynamicTextVar[] dynamicTextVars = DynamicTextServiceHelper.GetDynamicTextVars(this.Context, billBiz);
            if (ListUtils.IsEmpty(dynamicTextVars))
                return;
            JSONArray headVars = new JSONArray();
            JSONArray allVars = new JSONArray();
            // Each variable becomes a row of type name, text, key name text and key. Every row
            // goes into allVars, but only rows whose Type is "BillHead" also go into headVars, so
            // the title editor offers header variables only while the content editor offers all of
            // them.
            foreach (DynamicTextVar dynamicTextVar in dynamicTextVars)
            {
                JSONArray varRow = new JSONArray();
                varRow.Add(dynamicTextVar.TypeName);
                varRow.Add(dynamicTextVar.Text);
                varRow.Add(dynamicTextVar.KeyNameText);
                varRow.Add(dynamicTextVar.Key);
                allVars.Add(varRow);
                if (dynamicTextVar.Type == "BillHead")
                    headVars.Add(varRow);
            }
            // The null-conditional call skips a control that is not found on the layout.
            this.View.GetControl<WorkflowDynamicText>("FTitle")?.SetPropertyData(headVars);
            this.View.GetControl<WorkflowDynamicText>("FContent")?.SetPropertyData(allVars);
        }

        private void HideMainMenu()
        {
            // Defaults to false when the parameter is absent, and in that case the menu stays as
            // it is.
            bool hideMenu = ObjectUtils.Object2Bool(this.View.OpenParameter.GetCustomParameter("HideMenu"), false);
            if (!hideMenu)
                return;

            var menu = this.View.LayoutInfo.GetFormAppearance().Menu;
            if (menu == null)
                return;

            // Hides each top-level bar item of the form's main menu, one at a time by key.
            foreach (var barItem in menu.BarItems)
                this.View.GetMainBarItem(barItem.Key).Visible = false;
        }
    }
}
