/*
 * Loads an IBPM_Action record by id through BusinessDataServiceHelper.LoadSingle and wraps it in
 * ActionModel, returning null when nothing is found, so callers must check before reading Id or
 * FormId.
 */
using Kingdee.BOS.IBPM.Model.Designer;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.IBPM.ServiceHelper
{
    /// <summary>
    /// 动作（IBPM_Action）服务
    /// </summary>
    public static class ActionServiceHelper
    {
        private const string ActionFormId = "IBPM_Action";

        /// <summary>
        /// 动作，不存在时为null
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public static ActionModel GetActionModel(Context ctx, string actionId)
        {
            DynamicObject action = BusinessDataServiceHelper.LoadSingle(ctx, actionId, ActionFormId);
            if (action == null)
            {
                return null;
            }
            return new ActionModel(action);
        }
    }
}
