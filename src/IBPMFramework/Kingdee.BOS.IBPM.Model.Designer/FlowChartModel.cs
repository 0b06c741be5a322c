/*
 * Wraps a loaded process definition package and exposes its definition XML and designer XML as
 * strings via Object2String; each read goes to the package, so later changes to it show through.
 */
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.Model.Designer
{
    /// <summary>
    /// 流程定义（IBPM_ProcDef）的流程图
    /// </summary>
    public class FlowChartModel
    {
        private readonly DynamicObject _dataEntity;

        public FlowChartModel(DynamicObject dataEntity)
        {
            this._dataEntity = dataEntity;
        }

        /// <summary>
        /// 流程定义XML
        /// </summary>
        public string DefinitionXml
        {
            get { return ObjectUtils.Object2String(this._dataEntity["DefinitionXml"]); }
        }

        /// <summary>
        /// 流程设计XML
        /// </summary>
        public string DesignerXml
        {
            get { return ObjectUtils.Object2String(this._dataEntity["DesignerXml"]); }
        }
    }
}
