/*
 * Edits the service parameters for sending a message. Its data is a form type and a message
 * definition, both held in basedata fields. When opened with a "BillFormId" parameter, it prefills
 * the form type field. GetServiceParaData and SetServiceParaData convert the two fields to and
 * from JSON under the keys "FormId" and "MessageDefId". The description is always empty.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    /// <summary>
    /// 智能业务服务参数_发送消息插件
    /// </summary>
    [HotUpdate]
    [Description("智能业务服务参数_发送消息插件")]
    public class SendMessageServiceParamPlugIn: ServiceParamBasePlugIn
    {
        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            // A blank or missing "BillFormId" leaves FFormId untouched.
            var formid = ObjectUtils.Object2String(View.OpenParameter.GetCustomParameter("BillFormId"));
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formid))
            {
                Model.SetValue("FFormId", formid);
            }
        }
        /// <summary>
        /// 获取服务参数数据
        /// </summary>
        public override JSONObject GetServiceParaData()
        {
            JSONObject param = new JSONObject();
            // Each key holds the field's id, or null when the field is empty.
            param.Put("FormId", PlugInHelper.GetBasedataFieldId(Model, "FFormId"));
            param.Put("MessageDefId", PlugInHelper.GetBasedataFieldId(Model, "FMessageDefId"));
            return param;
        }

        /// <summary>
        /// 获取服务参数数据描述
        /// </summary>
        public override String GetServiceParaDescription()
        {
            return String.Empty;
        }

        /// <summary>
        /// 设置服务参数数据
        /// </summary>
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            // Missing keys default to an empty string, which is still written into the fields.
            jsonObj.TryGetValue("FormId", String.Empty, out String formId);
            jsonObj.TryGetValue("MessageDefId", String.Empty, out String messageDefId);

            Model.SetValue("FFormId", formId);
            Model.SetValue("FMessageDefId", messageDefId);
        }
    }
}
