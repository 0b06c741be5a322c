namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 变量所指基础资料的参与人类型
    /// </summary>
    public enum ParticipantType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0
    }
}
