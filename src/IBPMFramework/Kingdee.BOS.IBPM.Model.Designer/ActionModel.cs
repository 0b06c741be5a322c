/*
 * Wraps a loaded action data package and reads its Id and parameter form id as strings through
 * Object2String, offering no setters.
 */
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.Model.Designer
{
    /// <summary>
    /// 动作（IBPM_Action）
    /// </summary>
    public class ActionModel
    {
        private readonly DynamicObject _dataEntity;

        public ActionModel(DynamicObject dataEntity)
        {
            this._dataEntity = dataEntity;
        }

        /// <summary>
        /// 动作内码
        /// </summary>
        public string Id
        {
            get { return ObjectUtils.Object2String(this._dataEntity["Id"]); }
        }

        /// <summary>
        /// 动作的参数设置表单标识
        /// </summary>
        public string FormId
        {
            get { return ObjectUtils.Object2String(this._dataEntity["FormId"]); }
        }
    }
}
