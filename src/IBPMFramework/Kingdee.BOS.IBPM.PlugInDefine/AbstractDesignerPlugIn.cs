/*
 * Serves as the base for designer settings forms that edit one flow element. OnInitialize decodes
 * the Base64 inputData parameter into ElementInfo, and AfterCreateNewData shows it through
 * SetValue. The tbSave button runs BeforeGetValue, then GetValue, and hands the re-encoded element
 * to the parent before closing, while tbCancel closes with nothing returned. Both directions use
 * IBPMSerializer, so the caller must encode inputData the same way.
 */
using System;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.IBPM.Core;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugInDefine
{
    /// <summary>
    /// 流程设计器元素设置插件基类：读入参数inputData中的元素，保存时把元素返回给设计器
    /// </summary>
    /// <typeparam name="T">元素类型</typeparam>
    public abstract class AbstractDesignerPlugIn<T> : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// 设置中的元素
        /// </summary>
        protected T ElementInfo { get; set; }

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            string inputData = e.Paramter.GetCustomParameter("inputData").ToString();
            this.ElementInfo = new IBPMSerializer().DeserializeFromBase64<T>(inputData);
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            this.SetValue();
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            // Bar item keys are compared ignoring case, so TBSAVE also saves.
            base.BarItemClick(e);
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
            {
                this.Save();
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbCancel"))
            {
                this.View.Close();
            }
        }

        /// <summary>
        /// 把元素的值显示到界面
        /// </summary>
        protected abstract void SetValue();

        /// <summary>
        /// 取界面的值之前的检查
        /// </summary>
        /// <returns></returns>
        protected virtual bool BeforeGetValue()
        {
            return true;
        }

        /// <summary>
        /// 把界面的值取回元素
        /// </summary>
        /// <returns></returns>
        protected abstract bool GetValue();

        /// <summary>
        /// 返回重新序列化的元素并关闭
        /// </summary>
        private void Save()
        {
            // GetValue is skipped when BeforeGetValue fails, and either failure leaves the form
            // open with nothing returned.
            if (!this.BeforeGetValue() || !this.GetValue())
            {
                return;
            }
            string data = new IBPMSerializer().SerializeToBase64(this.ElementInfo);
            this.View.ReturnToParentWindow(data);
            this.View.Close();
        }
    }
}
