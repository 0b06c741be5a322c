namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 流程
    /// </summary>
    public class FlowElement
    {
        /// <summary>
        /// 名称
        /// </summary>
        public LocaleValue DisplayName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public LocaleValue Description { get; set; }

        /// <summary>
        /// 流程设置
        /// </summary>
        public FlowConfig Config { get; set; }
    }
}
