/*
 * Edits a flow element's display name, description and schedule text. The element arrives
 * base64-serialized in inputData and is shown when new data is created. tbSave copies the fields
 * back, serializes the element to base64 and returns it to the parent window before closing.
 * tbCancel closes without returning data.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.IBPM.Core;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    [HotUpdate]
    [Description("流程设计-流程设置插件")]
    public class FlowDesignerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Holds the deserialized element between initialization and save; SetValue and GetValue
        /// both work on it.
        /// </summary>
        protected FlowElement _element;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            string jsonParam = e.Paramter.GetCustomParameter("inputData").ToString();
            _element = new IBPMSerializer().DeserializeFromBase64<FlowElement>(jsonParam);
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            SetValue();
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
            {
                Save();
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbCancel"))
            {
                Cancel();
            }
        }


        protected void SetValue()
        {
            View.Model.SetValue("FDisplayName", _element.DisplayName);
            View.Model.SetValue("FDescription", _element.Description);
            if (_element.Config != null)
            {
                // The Config's Cron value is edited through the FTitle field; without a Config the
                // field stays blank.
                View.Model.SetValue("FTitle", _element.Config.Cron);
            }
        }

        protected void GetValue()
        {
            _element.DisplayName = this.Model.GetValue("FDisplayName") as LocaleValue;
            _element.Description = this.Model.GetValue("FDescription") as LocaleValue;
            // A Config is created on save if the element had none, so Cron is always written.
            if (_element.Config == null)
            {
                _element.Config = new FlowConfig();
            }
            _element.Config.Cron = ObjectUtils.Object2String(this.Model.GetValue("FTitle"));
        }

        protected void Save()
        {
            GetValue();
            IBPMSerializer serialize = new IBPMSerializer();
            string str = serialize.SerializeToBase64(_element);
            // The return value is the serialized element itself.
            View.ReturnToParentWindow(str);
            View.Close();
        }

        protected void Cancel()
        {
            View.Close();
        }
    }
}
