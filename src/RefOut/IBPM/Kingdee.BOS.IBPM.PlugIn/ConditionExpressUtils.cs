/*
 * Turns the state of an embedded condition-editing view into a RuleExpression and prepares
 * variable data for that editor. GetRuleExpression reads three model fields from the view found by
 * page id: the backup condition expression, the filter expression and the filter SQL. The SQL is
 * rewritten into expression syntax: N-prefixed literals are stripped, {ts'..'} becomes
 * datetime('..') and Like/Not Like patterns become find calls. The result is then joined with the
 * backup expression by AND. Custom condition rows from the FEntityCustCondition entry are
 * collected together with the class each condition type parses to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.Condition;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.IBPM.Model;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Enumeration;
using Kingdee.BOS.Workflow.Model;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    internal class ConditionExpressUtils
    {
        public const string KEY_CustomizeExpression = "CustomizeExpression";

        /// <summary>
        /// Entry key of the custom condition grid; the KEY_Condition* constants are field keys
        /// inside its rows.
        /// </summary>
        public const string KEY_EntityCustCondition = "FEntityCustCondition";

        public const string KEY_ConditionType = "FConditionType";

        public const string KEY_ConditionName = "FConditionName";

        public const string KEY_ConditionKey = "FConditionKey";

        public const string KEY_ConditionLeftBracket = "FLeftBracket";

        public const string KEY_ConditionRightBracket = "FRightBracket";

        public const string KEY_ConditionLogic = "FLogic";

        /// <summary>
        /// These two names are the same strings as the custom parameter keys used by
        /// LineDesignerPlugIn.ShowFormCondition.
        /// </summary>
        internal const string Param_FilterExpression = "FilterExpression";

        internal const string Param_ConditionExpression = "ConditionExpression";

        /// <summary>
        /// 获取条件表达式插件的数据
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        internal static RuleExpression GetRuleExpression(IDynamicFormView view, string pageId)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view is null");
            }
            if (string.IsNullOrWhiteSpace(pageId))
            {
                throw new ArgumentNullException("pageId is null");
            }
            // A missing page is not an error: the caller gets an empty RuleExpression, and the
            // custom rows are not read.
            IDynamicFormView formView = view.GetView(pageId);
            if (formView == null)
            {
                return new RuleExpression();
            }
            string expressionBak = (formView.Model.GetValue("FExpresssionBak") as string);
            string filterExpression = (formView.Model.GetValue("FFilterExpression") as string);
            string valueOfFilterSQL = (formView.Model.GetValue("FFilterSQL") as string);
            string filterSQLConvert = FilterSQLToExpression(valueOfFilterSQL);
            if (!string.IsNullOrWhiteSpace(expressionBak))
            {
                // Example: SQL that converts to "FQty > 1" and backup "FPrice < 5" give "FQty > 1
                // AND ( FPrice < 5 )"; with blank SQL the backup expression is used alone.
                filterSQLConvert = (string.IsNullOrWhiteSpace(filterSQLConvert) ? expressionBak : (filterSQLConvert + " AND ( " + expressionBak + " )"));
            }
            RuleExpression ruleExpression = new RuleExpression();
            // CompiledExpression holds the merged text, while ConditionExpression keeps only the
            // backup part and FilterExpression keeps the raw filter text.
            ruleExpression.CompiledExpression = filterSQLConvert;
            ruleExpression.ConditionExpression = expressionBak;
            ruleExpression.FilterExpression = filterExpression;
            ruleExpression.CustomizeConditionRows = GetCustomizeConditions(view, pageId);
            return ruleExpression;
        }

        private static string FilterSQLToExpression(string filterSQL)
        {
            // Null, empty or blank input is returned as is, so a null SQL stays null.
            if (string.IsNullOrWhiteSpace(filterSQL))
            {
                return filterSQL;
            }
            // Plain replacements: "FName = N'ab'" becomes "FName = 'ab'" and "{ts'X'}" becomes
            // "datetime('X')". "Like N'" is not in the list, so the N prefix survives for the Like
            // patterns handled next. Any other "'}" in the text is also rewritten to "')".
            string result = filterSQL.Replace("= N'", "= '").Replace("=N'", "='").Replace("> N'", "> '").Replace(">N'", ">'").Replace("< N'", "< '")
                .Replace("<N'", "<'")
                .Replace("in (N'", "in ('")
                .Replace("',N'", "','")
                .Replace("', N'", "', '")
                .Replace("{ts'", "datetime('")
                .Replace("'}", "')");
            // Not Like must be converted first, because the contain pattern would otherwise take
            // the word Not as the field name in "FName Not Like N'%a%'".
            result = ConvertNotContainExpression(result);
            result = ConvertContainExpression(result);
            return result;
        }

        private static string ConvertContainExpression(string expression)
        {
            string result = expression;
            // Only values wrapped in % on both sides match, ignoring case, and the lazy group
            // stops at the first %' so several patterns convert separately. Example: "FName Like
            // N'%ab%'" becomes "(FName <> null And FName.find('ab') >= 0)", while "FName Like
            // N'ab%'" stays unchanged.
            string pattern = "([\\w\\.]+) Like N'%([\\w\\W]*?)%'";
            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (reg.IsMatch(expression))
            {
                string replacement = "($1 <> null And $1.find('$2') >= 0)";
                result = reg.Replace(expression, replacement);
            }
            return result;
        }

        private static string ConvertNotContainExpression(string expression)
        {
            string result = expression;
            // Example: "FName Not Like N'%ab%'" becomes "(FName == null Or FName.find('ab') < 0)",
            // the negation of the contain form.
            string pattern = "([\\w\\.]+) Not Like N'%([\\w\\W]*?)%'";
            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (reg.IsMatch(expression))
            {
                string replacement = "($1 == null Or $1.find('$2') < 0)";
                result = reg.Replace(expression, replacement);
            }
            return result;
        }

        /// <summary>
        /// 获取条件表达式树的数据
        /// </summary>
        /// <returns></returns>
        internal static JSONArray GetConditionContextData(Dictionary<string, Variable> dicVariable)
        {
            JSONArray conditionContextData = new JSONArray();
            foreach (Variable item in dicVariable.Values)
            {
                string tag = "System";
                string tagName = ResManager.LoadKDString("系统变量", "002406030017401", SubSystemType.WF);
                switch (item.VariableScope)
                {
                    case VariableScope.Process:
                        tag = "Process";
                        tagName = ResManager.LoadKDString("流程变量", "002406030017347", SubSystemType.WF);
                        break;
                    case VariableScope.Activity:
                        tag = "Activity";
                        tagName = ResManager.LoadKDString("节点变量", "002406030017545", SubSystemType.WF);
                        break;
                    case VariableScope.Function:
                        tag = "Function";
                        tagName = ResManager.LoadKDString("函数", "00222901030035368", SubSystemType.WF);
                        break;
                }
                JSONArray node = new JSONArray();
                node.Add(tagName);
                node.Add(item.Name);
                node.Add(item.Description.ToString());
                node.Add(tag);
                conditionContextData.Add(node);
            }
            return conditionContextData;
        }

        /// <summary>
        /// 获取自定义条件
        /// </summary>
        /// <param name="view"></param>
        /// <param name="pageId"></param>
        /// <returns></returns>
        private static List<CustomizeConditionRow> GetCustomizeConditions(IDynamicFormView view, string pageId)
        {
            List<CustomizeConditionRow> customizeConditionRows = null;
            IDynamicFormModel model = view.GetView(pageId).Model;
            int rowCount = model.GetEntryRowCount(KEY_EntityCustCondition);
            if (rowCount > 0)
            {
                customizeConditionRows = new List<CustomizeConditionRow>();
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    DynamicObject conditionTypeDyObj = model.GetValue(KEY_ConditionType, rowIndex) as DynamicObject;
                    //跳过基础资料为空的行
                    if (conditionTypeDyObj == null || (!conditionTypeDyObj.Contains("Id")))
                        continue;

                    CustomizeConditionRow conditionRow = new CustomizeConditionRow();
                    conditionRow.LeftBracket = Convert.ToString(model.GetValue(KEY_ConditionLeftBracket, rowIndex));
                    // The Id of the base-data condition type becomes ConditionType and is used
                    // below to load the type record.
                    conditionRow.ConditionType = Convert.ToString(conditionTypeDyObj["Id"]);
                    conditionRow.ConditionKey = Convert.ToString(model.GetValue(KEY_ConditionKey, rowIndex));
                    conditionRow.ConditionName = Convert.ToString(model.GetValue(KEY_ConditionName, rowIndex));
                    conditionRow.RightBracket = Convert.ToString(model.GetValue(KEY_ConditionRightBracket, rowIndex));
                    // Logic keeps its default unless the cell holds a value; that value is
                    // converted to int and cast to the enum.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(model.GetValue(KEY_ConditionLogic, rowIndex)))
                    {
                        conditionRow.Logic = (ConditionLogic)Convert.ToInt32(model.GetValue(KEY_ConditionLogic, rowIndex));
                    }
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(conditionRow.ConditionType))
                    {
                        // One load per row; a record that is not found leaves ConditionClass
                        // empty.
                        DynamicObject conditionTypeObj = BusinessDataServiceHelper.LoadSingle(view.Context, conditionRow.ConditionType, ConditionType.ConditionTypeObjectType);
                        if (conditionTypeObj != null)
                        {
                            conditionRow.ConditionClass = ((ConditionType)conditionTypeObj).ParseClass;
                        }
                    }
                    // A row whose type has no parse class stops the whole collection with an
                    // exception, so GetRuleExpression fails rather than returning a partial list.
                    // This includes an Id that converts to an empty string.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(conditionRow.ConditionClass))
                    {
                        string formatMsg = string.Format(ResManager.LoadKDString("自定义条件中的条件类型{0}，未解析到其执行类，请联系管理员进行配置", "002406000005284", SubSystemType.WF), conditionRow.ConditionType);
                        throw new Exception(formatMsg);
                    }
                    customizeConditionRows.Add(conditionRow);
                }
            }
            return customizeConditionRows;
        }
    }
}
