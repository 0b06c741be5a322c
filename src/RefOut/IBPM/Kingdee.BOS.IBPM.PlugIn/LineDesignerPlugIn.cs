/*
 * Edits a connection line of the flow (line id, name, description and the chosen condition), built
 * on the generic designer base class for LineElement. When values are read back, a condition must
 * be selected. The transition rule is then rebuilt from the condition form page whose id is
 * created at initialization. The condition tab is hidden after binding.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.IBPM.PlugInDefine;
using Kingdee.BOS.IBPM.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    [HotUpdate]
    [Description("流程设计-连线设置插件")]
    public class LineDesignerPlugIn : AbstractDesignerPlugIn<LineElement>
    {
        /// <summary>
        /// Page id kept for the embedded condition form; ShowFormCondition opens the form under
        /// this id and GetValue reads it back.
        /// </summary>
        private string _conditionPageId;
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            this._conditionPageId = Guid.NewGuid().ToString();
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Hidden again after each data binding.
            this.View.GetControl("FTabCondition").Visible = false;
        }

        protected override void SetValue()
        {
            View.Model.SetValue("FLineId", ElementInfo.LineId);
            View.Model.SetValue("FDisplayName", ElementInfo.DisplayName);
            View.Model.SetValue("FDescription", ElementInfo.Description);
            View.Model.SetValue("FConditionId", ElementInfo.ConditionId);
        }

        protected override bool BeforeGetValue()
        {
            // No extra checks run before values are read.
            return true;
        }

        protected override bool GetValue()
        {
            ElementInfo.DisplayName = this.Model.GetValue("FDisplayName") as LocaleValue;
            ElementInfo.Description = this.Model.GetValue("FDescription") as LocaleValue;
            DynamicObject condition = this.Model.GetValue("FConditionId") as DynamicObject;
            if (condition == null)
            {
                // Saving without a condition stops with a business exception.
                throw new KDBusinessException("?????????", "请选择条件");
            }
            // ConditionId takes the first property value of the selected condition record.
            ElementInfo.ConditionId = ObjectUtils.Object2String(condition[0]);
            // If no form is open under _conditionPageId, this yields an empty RuleExpression.
            ElementInfo.TransitionCondition = ConditionExpressUtils.GetRuleExpression(this.View, _conditionPageId);
            return true;
        }

        private void ShowFormCondition(string pageId)
        {
            DynamicFormShowParameter formParameter = new DynamicFormShowParameter();
            formParameter.FormId = "IBPM_D_Condition";
            formParameter.PageId = pageId;
            formParameter.OpenStyle.ShowType = ShowType.InContainer;
            formParameter.OpenStyle.TagetKey = "FExpressionPanel";
            // The condition editor receives the line's variables as JSON tree data and the form
            // id. It also gets the previous filter and condition texts when a rule already exists.
            formParameter.CustomParams.Add("TreeDataSource", JsonUtil.Serialize(ConditionExpressUtils.GetConditionContextData(FlowChartServiceHelper.GetVariableForLine(this.Context))));
            formParameter.CustomParams.Add("FormId", ElementInfo.FormId);
            if (ElementInfo.TransitionCondition != null)
            {
                formParameter.CustomParams.Add("FilterExpression", ElementInfo.TransitionCondition.FilterExpression);
                formParameter.CustomParams.Add("ConditionExpression", ElementInfo.TransitionCondition.ConditionExpression);
            }
            this.View.ShowForm(formParameter);
        }
    }
}
