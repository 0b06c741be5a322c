using Kingdee.BOS.Condition;

namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 自定义条件行
    /// </summary>
    public class CustomizeConditionRow
    {
        /// <summary>
        /// 左括号
        /// </summary>
        public string LeftBracket { get; set; }

        /// <summary>
        /// 条件类型内码
        /// </summary>
        public string ConditionType { get; set; }

        /// <summary>
        /// 条件标识
        /// </summary>
        public string ConditionKey { get; set; }

        /// <summary>
        /// 条件名称
        /// </summary>
        public string ConditionName { get; set; }

        /// <summary>
        /// 右括号
        /// </summary>
        public string RightBracket { get; set; }

        /// <summary>
        /// 与下一行的逻辑
        /// </summary>
        public ConditionLogic Logic { get; set; }

        /// <summary>
        /// 条件类型的解析类
        /// </summary>
        public string ConditionClass { get; set; }
    }
}
