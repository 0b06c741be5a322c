namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 连线
    /// </summary>
    public class LineElement
    {
        /// <summary>
        /// 连线标识
        /// </summary>
        public string LineId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public LocaleValue DisplayName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public LocaleValue Description { get; set; }

        /// <summary>
        /// 条件（IBPM_Condition）内码
        /// </summary>
        public string ConditionId { get; set; }

        /// <summary>
        /// 流转条件
        /// </summary>
        public RuleExpression TransitionCondition { get; set; }

        /// <summary>
        /// 条件所依据的单据标识
        /// </summary>
        public string FormId { get; set; }
    }
}
