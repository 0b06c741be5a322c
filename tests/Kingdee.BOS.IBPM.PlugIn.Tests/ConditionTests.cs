/*
 * Drives the condition designer (IBPM_D_Condition) and the condition bill (IBPM_Condition) through
 * Open, grid updates and ExpressionChanged events. The assertions fix how filter rows become SQL
 * for the designer and an expression for the bill. They also fix how an expression is turned into
 * its caption form, and what a saved condition holds after a reload. Custom condition rows are
 * checked at their F7 and at save, including a type that has no parse class.
 */
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The designer's condition expression, IBPM_D_Condition, and the condition definition, IBPM_Condition.</summary>
    public class ConditionTests : RuntimeTest
    {
        /// <summary>
        /// Each row holds a group caption, a variable key, its caption and its scope; the tree's
        /// Bill group is not listed here and comes from the FormId fields.
        /// </summary>
        private const string TreeDataSource = "[[\"系统变量\",\"CurrentUserId\",\"当前用户\",\"System\"],[\"函数\",\"max\",\"最大值\",\"Function\"]]";

        /// <summary>
        /// Builds one filter-grid row; logic defaults to "0", and the expected results join such
        /// rows with AND.
        /// </summary>
        private static string Row(string field, string compare, string value, string logic = "0") =>
            $"{{\"Left\":\"\",\"FieldName\":\"{field}\",\"Compare\":\"{compare}\",\"Value\":\"{value}\",\"Right\":\"\",\"Logic\":\"{logic}\"}}";

        [Fact]
        public void DesignerBuildsTreeAndGridAndTranslatesFilterAndExpression()
        {
            var page = Open("IBPM_D_Condition", ("FormId", "SAL_SaleOrder"), ("TreeDataSource", TreeDataSource),
                ("FilterExpression", "[" + Row("FBillNo", "67", "SO1") + "]"), ("ConditionExpression", "CurrentUserId == 1 and FQty < maxQty"));
            var tree = page.GetControl<TreeView>("FSourceTree");
            Assert.Equal(new[] { "System", "Bill", "Function" }, tree.RootNode.children.Select(n => n.id));
            var customer = tree.RootNode.children[1].children.Single(n => n.id == "FCustId");
            // A base-data field's children are its subfields, with dotted ids such as
            // FCustId.FName.
            Assert.Equal(new[] { "FCustId.FName", "FCustId.FNumber", "FCustId.FShortName" }, customer.children.Select(n => n.id));
            Assert.Contains("ExpandNode(Bill)", tree.Actions);
            Assert.Contains("AddExpressionItem [\"CurrentUserId\"]", page.Actions);

            var grid = page.GetControl<FilterGrid>("FFilterGrid");
            Assert.Equal(10, ((System.Collections.Generic.IEnumerable<object>)grid.CompareTypes).Count());
            var fields = ((JSONArray)grid.FilterFields).Cast<JSONObject>().Select(f => (string)f["FieldName"]).ToList();
            Assert.Contains("FBillNo", fields);
            Assert.DoesNotContain("FIsFree", fields);
            Assert.NotNull(grid.FilterRows);

            page.UpdateValue("FFilterGrid", "[" + Row("FBillNo", "67", "SO1", "1") + "," + Row("FNote", "17", "急") + "]");
            // The first row's logic "1" joins it to the next row with OR, and string values appear
            // as N'…', with the like row wrapped in %…%.
            Assert.Equal("FBillNo = N'SO1' OR FNote Like N'%急%'", page.Model.GetValue("FFilterSQL"));

            ((IDynamicFormViewService)page).CustomEvents(page.PageId, "ExpressionChanged", "FQty > 10 and max(FPrice) > CurrentUserId and FCustId.FShortName == 'A'");
            // The raw text is kept in FExpresssionBak, with that spelling of the field name.
            Assert.Equal("FQty > 10 and max(FPrice) > CurrentUserId and FCustId.FShortName == 'A'", page.Model.GetValue("FExpresssionBak"));
            // Field and variable keys are replaced by their captions, and the function name is
            // upper-cased.
            Assert.Equal("数量 > 10 and MAX(单价) > 当前用户 and 客户.简称 == 'A'", page.Model.GetValue("FExpressionDesc"));
            ((IDynamicFormViewService)page).CustomEvents(page.PageId, "ExpressionChanged", "FQty > Qty and FPrice < maxPrice");
            // Replacement works on whole identifiers only: Qty and maxPrice match no key, so they
            // stay as written, even though max alone is a function.
            Assert.Equal("数量 > Qty and 单价 < maxPrice", page.Model.GetValue("FExpressionDesc"));

            page.ClickTreeNode("FSourceTree", "MAX");
            // Clicking a function node shows a remark that starts with its caption and key.
            Assert.StartsWith("最大值函数(max)", (string)page.GetControl("FLabelRemarks").Value);
        }

        [Fact]
        public void GridRowOfAnUnknownFieldLeavesTheSqlEmptyWithItsMessage()
        {
            var page = Open("IBPM_D_Condition", ("FormId", "SAL_SaleOrder"), ("TreeDataSource", "[]"));
            page.UpdateValue("FFilterGrid", "[" + Row("FNoSuch", "67", "1") + "]");
            // A row naming a field the form lacks gives an empty SQL, and the message naming that
            // field is kept in the session under FILTERSQL_ERRORMSG.
            Assert.Equal("", page.Model.GetValue("FFilterSQL"));
            Assert.Contains("FNoSuch", (string)page.Session["FILTERSQL_ERRORMSG"]);
        }

        [Fact]
        public void ConditionBillSavesTheFilterAsAnExpressionWithItsCustomConditions()
        {
            // A null id opens a new bill, and setting FTagetForm is what fills the source tree.
            var bill = OpenBill("IBPM_Condition", null);
            bill.SetValue("FName", "大单");
            bill.SetValue("FTagetForm", "SAL_SaleOrder");
            Assert.NotNull(bill.GetControl<TreeView>("FSourceTree").RootNode);
            bill.UpdateValue("FFilterGrid", "[" + Row("FBillNo", "338", "SO1,SO2") + "," + Row("FNote", "17", "急") + "," + Row("FNote", "18", "缓") + "," + Row("FDate", "36", "2026-01-01") + "]");
            ((IDynamicFormViewService)bill).CustomEvents(bill.PageId, "ExpressionChanged", "FQty > minQty");
            Assert.Equal("数量 > minQty", bill.Model.GetValue("FExpressionDesc"));
            ((IDynamicFormViewService)bill).CustomEvents(bill.PageId, "ExpressionChanged", "FQty > 10");
            // Only the last ExpressionChanged counts, so FQty > 10 is the expression that gets
            // saved.
            Assert.Equal("数量 > 10", bill.Model.GetValue("FExpressionDesc"));

            bill.CreateNewEntryRow("FEntityCustCondition");
            bill.F7("FConditionName", 0);
            // F7 on a custom condition name before its type is chosen only logs this error and
            // opens no list.
            Assert.Contains("error [IBPM_Condition] 自定义条件类型为空，请先选择条件类型", Log);
            bill.SetValue("FConditionType", "CT_Credit", 0);
            bill.F7("FConditionName", 0);
            var list = (ListView)Page("SCM_CreditCondition");
            Assert.Equal("FDOCUMENTSTATUS = 'C' AND FFORBIDSTATUS = 'A'", ((ListShowParameter)list.OpenParameter).ListFilterParameter.Filter);
            list.ReturnSelected("CR002");
            // The list's returned id lands in FConditionKey of the same entry row.
            Assert.Equal("CR002", bill.Model.GetValue("FConditionKey", 0));
            bill.Save();

            var saved = DataStore.Table("IBPM_Condition").Last();
            var rule = KDObjectConverter.DeserializeObject<RuleExpression>((string)saved["Condition"]);
            // Per this expected string, the rows are joined with AND and the condition expression
            // is appended in parentheses. The comma-separated value becomes an in list, the like
            // rows become null-guarded find tests, and the date row becomes a datetime comparison.
            Assert.Equal("FBillNo in ('SO1','SO2') AND (FNote <> null And FNote.find('急') >= 0) AND (FNote == null Or FNote.find('缓') < 0)"
                + " AND FDate >= datetime('2026-01-01') AND ( FQty > 10 )", rule.CompiledExpression);
            Assert.Equal("FQty > 10", rule.ConditionExpression);
            var custom = rule.CustomizeConditionRows.Single();
            // The custom row records the parse class taken from its condition type and the name of
            // the selected condition.
            Assert.Equal("Kingdee.K3.SCM.Credit.CreditConditionParser,Kingdee.K3.SCM.Credit", custom.ConditionClass);
            Assert.Equal("账期检查", custom.ConditionName);

            var reopened = OpenBill("IBPM_Condition", saved["Id"].ToString());
            // On reload, the condition type is a DynamicObject whose Id is the type key.
            Assert.Equal("CT_Credit", ((Kingdee.BOS.Orm.DataEntity.DynamicObject)reopened.Model.GetValue("FConditionType", 0))["Id"]);
            Assert.Equal("FQty > 10", reopened.Model.GetValue("FExpression"));
            Assert.NotNull(reopened.GetControl<FilterGrid>("FFilterGrid").FilterRows);
        }

        [Fact]
        public void CustomConditionOfATypeWithoutParseClassIsNotSaved()
        {
            var bill = OpenBill("IBPM_Condition", null);
            bill.SetValue("FTagetForm", "SAL_SaleOrder");
            bill.CreateNewEntryRow("FEntityCustCondition");
            bill.SetValue("FConditionType", "CT_Stock", 0);
            int stored = DataStore.Table("IBPM_Condition").Count;
            bill.Save();
            Assert.Contains("error [IBPM_Condition] 自定义条件中的条件类型CT_Stock，未解析到其执行类，请联系管理员进行配置", Log);
            // Because CT_Stock has no parse class, the save logs an error and adds no row to the
            // table.
            Assert.Equal(stored, DataStore.Table("IBPM_Condition").Count);
        }
    }
}
