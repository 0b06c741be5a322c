namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 流程参与人成员
    /// </summary>
    public interface IMember
    {
        /// <summary>
        /// 成员标识（用户、角色的内码，变量的Key）
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// 成员名称
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 所属参与人类型的标识
        /// </summary>
        string ParticipantTypeId { get; set; }
    }
}
