namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 流程设置
    /// </summary>
    public class FlowConfig
    {
        /// <summary>
        /// 定时启动的Cron表达式
        /// </summary>
        public string Cron { get; set; }
    }
}
