/*
 * Opens the auto-push parameter page for a sale order, picks a target form and a conversion rule,
 * fills the filter grid and saves. It then reads the two returned strings, one JSON and one
 * summary text. The JSON is fed back as ServicePara with its rule key changed, which shows that a
 * reopened page takes its values from that parameter and not from its defaults.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The auto-push parameters, IBPM_SrvParamAutoConvert.</summary>
    public class AutoConvertTests : RuntimeTest
    {
        [Fact]
        public void AutoPushOffersMergingRulesOfThePushableTargetAndReturnsItsChoices()
        {
            var page = Open("IBPM_SrvParamAutoConvert", ("BillFormId", "SAL_SaleOrder"));
            var grid = page.GetControl<FilterGrid>("FFilterGrid");
            // Only the field name's ending is checked, so any prefix before FBillNo passes.
            Assert.Contains(((JSONArray)grid.FilterFields).Cast<JSONObject>(), f => ((string)f["FieldName"]).EndsWith("FBillNo"));

            // F7 on the target field opens the BOS_ObjectType list, and the test expects that list
            // to be filtered down to SAL_OUTSTOCK alone.
            page.F7("FTargetFormId");
            var targets = (ListView)Page("BOS_ObjectType");
            Assert.Equal("FID IN ('SAL_OUTSTOCK')", ((ListShowParameter)targets.OpenParameter).ListFilterParameter.Filter);
            targets.ReturnSelected("SAL_OUTSTOCK");
            var rules = page.GetControl<ComboFieldEditor>("FConvertRuleKey").ComboItems;
            // The rule combo starts with a blank item, and after the target is returned the model
            // already holds SO-OUT-ALL, the first rule listed.
            Assert.Equal(new[] { "", "SO-OUT-ALL", "SO-OUT-CUST" }, rules.Select(r => r.Value));
            Assert.Equal("SO-OUT-ALL", page.Model.GetValue("FConvertRuleKey"));

            // The first filter field offered is used, so the saved FilterExpression can be
            // compared with exactly this one-row string.
            string field = (string)((JSONObject)((JSONArray)grid.FilterFields)[0])["FieldName"];
            string expression = "[{\"Left\":\"\",\"FieldName\":\"" + field + "\",\"Compare\":\"67\",\"Value\":\"SO1\",\"Right\":\"\",\"Logic\":\"0\"}]";
            page.UpdateValue("FFilterGrid", expression);
            page.SetValue("FIsAutoSubmit", true);
            page.SetValue("FHasEntryCondition", true);
            page.ClickBarItem("tbSave");

            // ReturnData is a list: item 0 is the JSON parameter and item 1 is the summary lines,
            // which end with a newline, hence the trailing empty string.
            var returned = (List<string>)page.ReturnData;
            var json = JSONObject.Parse(returned[0]);
            Assert.Equal("SAL_OUTSTOCK", json["TargetFormId"]);
            Assert.Equal("SO-OUT-ALL", json["ConvertRuleKey"]);
            Assert.Equal(true, json["IsAutoSubmit"]);
            Assert.Equal(expression, json["FilterExpression"]);
            Assert.Equal(new[] { "自动下推参数如下：", "源单：销售订单[SAL_SaleOrder]", "目标单：销售出库单[SAL_OUTSTOCK]", "转换规则：销售订单至出库（合并）[SO-OUT-ALL]",
                "保存失败时自动暂存：否", "保存后自动提交：是", "保存后自动审核：否", "分录条件：有", "" }, returned[1].Split(System.Environment.NewLine));

            // Replacing SO-OUT-ALL with SO-OUT-CUST in the saved JSON lets the next assertion tell
            // a loaded rule from the default one.
            var again = Open("IBPM_SrvParamAutoConvert", ("BillFormId", "SAL_SaleOrder"), ("ServicePara", returned[0].Replace("SO-OUT-ALL", "SO-OUT-CUST")));
            Assert.Empty(Errors);
            Assert.Equal("SO-OUT-CUST", again.Model.GetValue("FConvertRuleKey"));
            Assert.NotNull(again.GetControl<FilterGrid>("FFilterGrid").FilterRows);
            again.ClickBarItem("tbSave");
            json = JSONObject.Parse(((List<string>)again.ReturnData)[0]);
            Assert.Equal("SO-OUT-CUST", json["ConvertRuleKey"]);
            // The filter survives the round trip unchanged.
            Assert.Equal(expression, json["FilterExpression"]);
        }
    }
}
