namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 用户参与人
    /// </summary>
    public class UserMember : IMember
    {
        /// <summary>
        /// 成员标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 成员名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属参与人类型的标识
        /// </summary>
        public string ParticipantTypeId { get; set; }
    }
}
