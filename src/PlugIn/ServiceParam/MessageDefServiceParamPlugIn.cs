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
        private const string SessionName_Members = "IBPM_SessionName_Members";
        private string _formId;
        private string _paricipantPageId;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            this._formId = ObjectUtils.Object2String(this.View.OpenParameter.GetCustomParameter("BillFormId"));
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)this._formId))
                return;

            FormMetadata formMetadata = FormMetaDataCache.GetCachedFormMetaData((Context)this.Context, this._formId);
            if (formMetadata == null)
                return;

            this.InitDynamicTextData(formMetadata.BusinessInfo);
        }

        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)this._formId))
                return;
            this.Model.SetValue("FFormId", (object)this._formId);
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            this.HideMainMenu();
            this.ShowFormParticipantDesigner();
        }

        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);
            if (!StringUtils.EqualsIgnoreCase(e.EventName, "Save") || this.View.ParentFormView == null)
                return;
            this.View.ParentFormView.Session["IBPM_SessionName_MessageDef"] = (object)this.GetServiceParam();
        }

        public override JSONObject GetServiceParaData()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject.Put("FormId", PlugInHelper.GetBasedataFieldId(this.Model, "FFormId"));
            jsonObject.Put("Title", this.Model.GetValue("FTitle"));
            jsonObject.Put("Content", this.Model.GetValue("FContent"));
            jsonObject.Put("ChkEmail", this.Model.GetValue("FChkEmail"));
            jsonObject.Put("ChkSMS", this.Model.GetValue("FChkSMS"));
            jsonObject.Put("ChkMobile", this.Model.GetValue("FChkMobile"));
            MemberCollection memberCollection = new MemberCollection();
            IDynamicFormView view = ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)this._paricipantPageId) ? (IDynamicFormView)null : this.View.GetView(this._paricipantPageId);
            if (view != null)
            {
                IDynamicFormViewService dynamicFormViewService = (IDynamicFormViewService)view;
                string pageId = this.View.PageId;
                dynamicFormViewService.CustomEvents(pageId, "Save", "");
                memberCollection.Members = this.GetMembers();
            }
            string str = ListUtils.IsEmpty<IMember>((IEnumerable<IMember>)memberCollection.Members) ? string.Empty : new IBPMSerializer().SerializeToBase64((object)memberCollection);
            jsonObject.Put("Receivers", (object)str);
            return jsonObject;
        }

        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

        public override void SetServiceParaData(JSONObject jsonObj)
        {
            jsonObj.TryGetValue<string>("Title", string.Empty, out string str1);
            jsonObj.TryGetValue<string>("Content", string.Empty, out string str2);
            jsonObj.TryGetValue<bool>("ChkEmail", false, out bool flag1);
            jsonObj.TryGetValue<bool>("ChkSMS", false, out bool flag2);
            jsonObj.TryGetValue<bool>("ChkMobile", false, out bool flag3);
            jsonObj.TryGetValue<string>("Receivers", string.Empty, out string str3);
            MemberCollection memberCollection = ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)str3) ? (MemberCollection)null : new IBPMSerializer().DeserializeFromBase64<MemberCollection>(str3);
            this.Model.SetValue("FTitle", (object)str1);
            this.Model.SetValue("FContent", (object)str2);
            this.Model.SetValue("FChkEmail", (object)flag1);
            this.Model.SetValue("FChkSMS", (object)flag2);
            this.Model.SetValue("FChkMobile", (object)flag3);
            this.View.Session["IBPM_SessionName_Members"] = memberCollection == null ? (object)null : (object)memberCollection.Members;
        }

        private void ShowFormParticipantDesigner()
        {
            this._paricipantPageId = Guid.NewGuid().ToString();
            DynamicFormShowParameter formShowParameter = new DynamicFormShowParameter();
            formShowParameter.FormId = "IBPM_D_Participant";
            formShowParameter.PageId = this._paricipantPageId;
            formShowParameter.Caption = ResManager.LoadKDString("接收人", "00222901030038961", SubSystemType.WF);
            formShowParameter.OpenStyle.ShowType = ShowType.InContainer;
            formShowParameter.OpenStyle.TagetKey = "FTabParticipant";
            this.View.ShowForm((FormShowParameter)formShowParameter);
        }

        private List<IMember> GetMembers()
        {
            object obj = (object)null;
            this.View.Session.TryGetValue("IBPM_SessionName_Members", out obj);
            this.View.Session["IBPM_SessionName_Members"] = (object)null;
            this.View.Session.Remove("IBPM_SessionName_Members");
            return obj as List<IMember>;
        }

        public void InitDynamicTextData(BusinessInfo billBiz)
        {
            DynamicTextVar[] dynamicTextVars = DynamicTextServiceHelper.GetDynamicTextVars((Context)this.Context, billBiz);
            if (ListUtils.IsEmpty<DynamicTextVar>((IEnumerable<DynamicTextVar>)dynamicTextVars))
                return;
            JSONArray jsonArray1 = new JSONArray();
            JSONArray jsonArray2 = new JSONArray();
            foreach (DynamicTextVar dynamicTextVar in dynamicTextVars)
            {
                JSONArray jsonArray3 = new JSONArray();
                ((List<object>)jsonArray3).Add((object)dynamicTextVar.TypeName);
                ((List<object>)jsonArray3).Add((object)dynamicTextVar.Text);
                ((List<object>)jsonArray3).Add((object)dynamicTextVar.KeyNameText);
                ((List<object>)jsonArray3).Add((object)dynamicTextVar.Key);
                ((List<object>)jsonArray2).Add((object)jsonArray3);
                if (dynamicTextVar.Type == "BillHead")
                    ((List<object>)jsonArray1).Add((object)jsonArray3);
            }
            this.View.GetControl<WorkflowDynamicText>("FTitle")?.SetPropertyData((object)jsonArray1);
            this.View.GetControl<WorkflowDynamicText>("FContent")?.SetPropertyData((object)jsonArray2);
        }

        private void HideMainMenu()
        {
            bool flag = ObjectUtils.Object2Bool(this.View.OpenParameter.GetCustomParameter("HideMenu"), false);
            if (!flag)
                return;

            var menu = this.View.LayoutInfo.GetFormAppearance().Menu;
            if (menu == null)
                return;

            foreach (var barItem in menu.BarItems)
                this.View.GetMainBarItem(barItem.Key).Visible = false;
        }
    }
}
