namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 自动服务节点
    /// </summary>
    public class ServiceNodeElement : NodeElement
    {
        /// <summary>
        /// 动作（IBPM_Action）内码
        /// </summary>
        public string ActionId { get; set; }

        /// <summary>
        /// 动作参数
        /// </summary>
        public string ActionConfig { get; set; }
    }
}
