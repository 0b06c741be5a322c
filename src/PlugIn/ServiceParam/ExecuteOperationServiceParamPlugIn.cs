/*
 * Edits the parameters of an operation-execution service: a target form id, an operation code, and
 * a grid of custom key/value parameters, stored as JSON under the keys FormId, OperationCode and
 * CustomParams. Before binding, it reads the bill form id from the open parameters and loads the
 * ids of operation types whose service invoke class is non-blank into _formOperationAll. It then
 * fills the operation combo for that form, and presets the form field only when no saved parameter
 * text was passed in. GetServiceParaData and SetServiceParaData must use the same keys.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;

namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    /// <summary>
    /// 智能业务服务参数_执行操作插件
    /// </summary>
    [Description("智能业务服务参数_执行操作插件"), HotUpdate]
    public class ExecuteOperationServiceParamPlugIn : ServiceParamBasePlugIn
    {
        /// <summary>
        /// 加载数据前事件
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeBindData(EventArgs e)
        {
            // The form id comes from the "BillFormId" custom parameter and drives both the
            // operation list and the default object type.
            string formId = ObjectUtils.Object2String(View.OpenParameter.GetCustomParameter("BillFormId"));
            // Loads the id and service invoke class of every BOS_FormOperationType record. Only
            // the ids whose class is non-blank are kept.
            _formOperationAll = BusinessDataServiceHelper.Load(base.Context, "BOS_FormOperationType", SelectorItemInfo.CreateItems("FID,FServiceInvokeClass")
                ).Where(m => !string.IsNullOrWhiteSpace(Convert.ToString(m["ServiceInvokeClass"]))).Select(m => Convert.ToInt64(m["Id"])).ToList();

            // The combo items are set before base.BeforeBindData runs, and LoadOperationList
            // clears FOperation, so the operation must be chosen again after the list is loaded.
            LoadOperationList(formId);
            base.BeforeBindData(e);

            string servicePara = ObjectUtils.Object2String(View.OpenParameter.GetCustomParameter("ServicePara"));
            // When parameter text was passed in, FOBJECTTYPEID is not preset here.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(servicePara))
            {
                this.Model.SetValue("FOBJECTTYPEID", formId);
            }

        }

        /// <summary>
        /// 加载操作列表
        /// </summary>
        /// <param name="formId"></param>
        private void LoadOperationList(string formId)
        {
            List<PrivateEnumItem> operationComboItems = PlugInHelper.BuildOperationEnumListForInvokeServiceOperation(base.Context, formId);
            // FOperation is reset before the new items are assigned, so no value is left that the
            // new list might not contain.
            View.Model.SetValue("FOperation", "");
            PrivateComboFieldEditor comboFieldEditor = View.GetControl<PrivateComboFieldEditor>("FOperation");
            comboFieldEditor.SetComboItems(operationComboItems);
        }

        /// <summary>
        /// 获取插件参数JSON对象
        /// </summary>
        /// <returns>获取插件参数JSON对象</returns>
        public override JSONObject GetServiceParaData()
        {
            // The form id is read as a base-data id through the helper, while SetServiceParaData
            // writes the plain string back into the same field.
            string formId = ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(this.Model, "FOBJECTTYPEID"));
            string operation = ObjectUtils.Object2String(this.Model.GetValue("FOperation"));
            Dictionary<string, string> customParams = new Dictionary<string, string>();
            DynamicObjectCollection dynamicObjectCollection = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity("FEntity"));
            if (!ListUtils.IsEmpty(dynamicObjectCollection))
            {
                dynamicObjectCollection.ToList().ForEach(m =>
                {
                    string paramKey = ObjectUtils.Object2String(m["ParamKey"]);
                    string paramValue = ObjectUtils.Object2String(m["ParamValue"]);

                    // A row is kept only when both its key and its value are non-blank. A repeated
                    // key overwrites the earlier one, so rows a=1 and a=2 give {"a":"2"}.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paramKey) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(paramValue))
                    {
                        customParams[paramKey] = paramValue;
                    }
                });
            }
            JSONObject items = new JSONObject();
            items.Put("FormId", formId);
            items.Put("OperationCode", operation);
            items.Put("CustomParams", customParams);
            return items;

        }

        /// <summary>
        /// 获取插件参数描述
        /// <para>（插件实现多语言版）</para>
        /// </summary>
        /// <returns></returns>
        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

        /// <summary>
        /// 显示插件参数JSON对象
        /// </summary>
        /// <param name="jsonObj">插件参数JSON对象</param>
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            jsonObj.TryGetValue("FormId", string.Empty, out string formId);
            jsonObj.TryGetValue("OperationCode", string.Empty, out string operationCode);
            jsonObj.TryGetValue<JSONObject>("CustomParams", null, out JSONObject customParams);
            this.Model.SetValue("FOBJECTTYPEID", formId);
            this.Model.SetValue("FOperation", operationCode);

            // A missing or empty CustomParams object leaves the grid untouched after the form and
            // operation are set.
            if (ListUtils.IsEmpty(customParams))
            {
                return;
            }

            int rowIndex = 0;
            Entity entity = View.BusinessInfo.GetEntity("FEntity");
            // One grid row is created per key, in key order. rowIndex is incremented only after
            // the value is written, so the key and value share a row.
            foreach (string param in customParams.Keys)
            {
                this.Model.CreateNewEntryRow(entity, rowIndex);
                this.Model.SetValue("FParamKey", param, rowIndex);
                this.Model.SetValue("FParamValue", customParams[param], rowIndex++);
            }
        }

        /// <summary>
        /// Holds the operation type ids loaded in BeforeBindData.
        /// </summary>
        private List<long> _formOperationAll;
    }
}
