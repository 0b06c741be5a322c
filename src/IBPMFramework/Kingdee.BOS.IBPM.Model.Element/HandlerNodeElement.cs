using System.Collections.Generic;

namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 人工服务节点
    /// </summary>
    public class HandlerNodeElement : NodeElement
    {
        /// <summary>
        /// 动作（IBPM_Action）内码
        /// </summary>
        public string ActionId { get; set; }

        /// <summary>
        /// 动作参数
        /// </summary>
        public string ActionConfig { get; set; }

        /// <summary>
        /// 处理人
        /// </summary>
        public List<IMember> Receivers { get; set; }
    }
}
