/*
 * Loads process definitions for the flow chart and supplies line-condition variables. GetModelById
 * wraps an IBPM_ProcDef record in FlowChartModel, or returns null when none is loaded.
 */
using System.Collections.Generic;
using Kingdee.BOS.IBPM.Model.Designer;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Workflow.Model;

namespace Kingdee.BOS.IBPM.ServiceHelper
{
    /// <summary>
    /// 流程定义（IBPM_ProcDef）流程图服务
    /// </summary>
    public static class FlowChartServiceHelper
    {
        private const string ProcDefFormId = "IBPM_ProcDef";

        /// <summary>
        /// 流程定义的流程图，流程定义不存在时为null
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="procDefId"></param>
        /// <returns></returns>
        public static FlowChartModel GetModelById(Context ctx, string procDefId)
        {
            DynamicObject procDef = BusinessDataServiceHelper.LoadSingle(ctx, procDefId, ProcDefFormId);
            if (procDef == null)
            {
                return null;
            }
            return new FlowChartModel(procDef);
        }

        /// <summary>
        /// 连线条件可用的变量。IBPM流程没有定义流程变量、节点变量的存储，这里没有可用的变量
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static Dictionary<string, Variable> GetVariableForLine(Context ctx)
        {
            // Builds a new empty dictionary on every call whatever the context, so one caller
            // filling it affects no other.
            return new Dictionary<string, Variable>();
        }
    }
}
