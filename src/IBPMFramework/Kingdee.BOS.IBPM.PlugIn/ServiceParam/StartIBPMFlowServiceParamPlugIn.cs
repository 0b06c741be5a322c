/*
 * Edits the service parameters for starting an IBPM flow. Three basedata fields are involved: form
 * type (FOBJECTTYPEID), process definition (FProcDefId) and process version (FProcVerId).
 * GetServiceParaData writes their ids as strings under "FormId", "ProcDefId" and "ProcVerId".
 * SetServiceParaData reads those same keys back into the fields. The form type is prefilled from
 * the opener only when no existing "ServicePara" was passed.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    [Description("智能业务服务参数_启动IBPM流程插件")]
    [HotUpdate]
    public class StartIBPMFlowServiceParamPlugIn: ServiceParamBasePlugIn
    {
        public override void BeforeBindData(System.EventArgs e)
        {
            base.BeforeBindData(e);
            var para = ObjectUtils.Object2String(View.OpenParameter.GetCustomParameter("ServicePara"));
            var formid = ObjectUtils.Object2String(View.OpenParameter.GetCustomParameter("BillFormId"));
            // When "ServicePara" is present, the field is not set here. When it is blank,
            // BillFormId is written even if it is also blank.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(para))
            {                
                Model.SetValue("FOBJECTTYPEID", formid);
            }
        }
        /// <summary>
        /// 获取服务参数数据
        /// </summary>
        public override JSONObject GetServiceParaData()
        {
            // Each id goes through Object2String, so the JSON holds string values rather than the
            // raw id objects.
            var formId = Kingdee.BOS.Util.ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(Model, "FOBJECTTYPEID"));
            var defId = Kingdee.BOS.Util.ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(Model, "FProcDefId"));
            var verId = Kingdee.BOS.Util.ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(Model, "FProcVerId"));
            JSONObject param = new JSONObject();
            param.Put("FormId", formId);
            param.Put("ProcDefId", defId);
            param.Put("ProcVerId", verId);
            return param;
        }

        /// <summary>
        /// 获取服务参数数据描述
        /// </summary>
        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

        /// <summary>
        /// 设置服务参数数据
        /// </summary>
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            // A missing key yields an empty string, which still overwrites the matching field.
            jsonObj.TryGetValue("FormId", string.Empty, out string formId);
            jsonObj.TryGetValue("ProcDefId", string.Empty, out string defId);
            jsonObj.TryGetValue("ProcVerId", string.Empty, out string verId);
            Model.SetValue("FOBJECTTYPEID", formId);
            Model.SetValue("FProcDefId", defId);
            Model.SetValue("FProcVerId", verId);
        }
    }
}
