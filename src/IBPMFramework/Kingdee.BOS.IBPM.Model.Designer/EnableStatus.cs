namespace Kingdee.BOS.IBPM.Model.Designer
{
    /// <summary>
    /// 流程版本的启用状态
    /// </summary>
    public enum EnableStatus
    {
        /// <summary>
        /// 禁用
        /// </summary>
        Disable = 0
    }
}
