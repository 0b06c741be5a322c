namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 节点
    /// </summary>
    public class NodeElement
    {
        /// <summary>
        /// 节点标识
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public LocaleValue DisplayName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public LocaleValue Description { get; set; }
    }
}
