using System.Collections.Generic;

namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 条件表达式
    /// </summary>
    public class RuleExpression
    {
        /// <summary>
        /// 执行用的表达式：过滤条件转换的表达式与条件表达式的组合
        /// </summary>
        public string CompiledExpression { get; set; }

        /// <summary>
        /// 条件表达式
        /// </summary>
        public string ConditionExpression { get; set; }

        /// <summary>
        /// 过滤条件
        /// </summary>
        public string FilterExpression { get; set; }

        /// <summary>
        /// 自定义条件行
        /// </summary>
        public List<CustomizeConditionRow> CustomizeConditionRows { get; set; }
    }
}
