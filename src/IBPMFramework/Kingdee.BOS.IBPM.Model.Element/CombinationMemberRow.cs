namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 组合参与人的单据体行
    /// </summary>
    public class CombinationMemberRow
    {
        /// <summary>
        /// 行的成员
        /// </summary>
        public IMember Member { get; set; }

        /// <summary>
        /// 行的说明
        /// </summary>
        public string Remark { get; set; }
    }
}
