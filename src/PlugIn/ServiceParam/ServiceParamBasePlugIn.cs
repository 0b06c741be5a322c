/*
 * Base class for forms that edit a service's parameters as a JSON package and hand them back to
 * the opening window. OnInitialize parses the ServicePara open parameter, and BeforeBindData then
 * passes that JSON to the subclass's SetServiceParaData to fill the form. On save, GetServiceParam
 * serializes the package that the subclass builds in GetServiceParaData. The save button returns a
 * two-item list of the serialized parameters and the text from GetServiceParaDescription, then
 * closes the form.
 */
namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 服务参数插件基类
    /// 使用时，实现抽象方法，更改json获取及赋值方式
    /// GetServiceParaData方法中，始终保持json包里的数据结构与实体关联关系中使用的一致
    /// </summary>
    public abstract class ServiceParamBasePlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Holds the parsed incoming parameters between OnInitialize and BeforeBindData; it stays
        /// null when no ServicePara was passed, and the form is then not filled.
        /// </summary>
        private JSONObject _serviceParamJson;

        /// <summary>
        /// 保存前获取参数json数据，实现者应将界面的参数信息作为json对象返回。
        /// </summary>
        /// <returns></returns>
        public abstract JSONObject GetServiceParaData();

        /// <summary>
        /// 保存前获取参数描述，实现者应将界面配置的参数摘要情况，补充到return返回的第二个元素
        /// </summary>
        /// <returns></returns>
        public abstract string GetServiceParaDescription();

        /// <summary>
        /// 初始化参数，实现者应当针对传入json参数包，设置界面的参数值
        /// </summary>
        /// <param name="jsonObj"></param>
        public abstract void SetServiceParaData(JSONObject jsonObj);
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
            {
                var servicePara = this.GetServiceParam();
                // When serialization yields a blank string, nothing is returned and the form stays
                // open.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(servicePara))
                {
                    var serviceParaDesc = this.GetServiceParaDescription();
                    var paramList = new List<string>() { servicePara, serviceParaDesc };
                    View.ReturnToParentWindow(paramList);
                    View.Close();
                }
            }
        }

        /// <summary>
        /// 通过获取参数json，得到字符串
        /// </summary>
        /// <returns></returns>
        public virtual string GetServiceParam()
        {
            // 获取实现者构建的参数json包
            var paramJson = this.GetServiceParaData();
            // A null package stops the save with a KDBusinessException instead of returning an
            // empty parameter string.
            if (paramJson == null)
            {
                throw new KDBusinessException("", "参数插件没有构建完整数据包。请检查方法[GetServiceParamJson]。");
            }
            return KDObjectConverter.SerializeObject(this.GetServiceParaData());
        }

        public override void BeforeBindData(EventArgs e)
        {
            if (_serviceParamJson != null)
            {
                this.SetServiceParaData(_serviceParamJson);
            }
        }
        public override void OnInitialize(InitializeEventArgs e)
        {
            string paraData = ObjectUtils.Object2String(View.OpenParameter.GetCustomParameter("ServicePara"));
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraData))
            {
                this._serviceParamJson = JSONObject.Parse(paraData);
            }
        }
    }
}
