namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 变量参与人
    /// </summary>
    public class VariableMember : IMember
    {
        /// <summary>
        /// 变量Key
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 变量名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属参与人类型的标识
        /// </summary>
        public string ParticipantTypeId { get; set; }

        /// <summary>
        /// 变量所指基础资料的参与人类型
        /// </summary>
        public ParticipantType ParticipantType { get; set; }

        /// <summary>
        /// 变量所指基础资料的表单标识
        /// </summary>
        public string RefBDFormId { get; set; }
    }
}
