/*
 * Exercises the process definition list and bill, the action list and the publisher against the
 * example data. It checks which pages the toolbar buttons open, with which parameters, and the SQL
 * filters handed to the reference lists. It also checks how the publisher numbers, stores and
 * refuses versions. Buttons that need a selected row only log a prompt when none is selected. The
 * IBPM_ProcVersion table holds a single version before these tests run.
 */
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The process design centre and bill, IBPM_ProcDef, the action list, IBPM_Action, and publishing a version, IBPM_Publisher.</summary>
    public class ProcessDefinitionTests : RuntimeTest
    {
        [Fact]
        public void DesignCentreOpensTheDesignerPublisherAndReferencesOfTheSelectedProcess()
        {
            var list = OpenList("IBPM_ProcDef");
            // With no row selected, tbEdit logs a prompt and opens nothing.
            list.ClickBarItem("tbEdit");
            Assert.Contains("message [IBPM_ProcDef] 请从列表选中一个流程", Log);

            list.Select("PD001");
            list.ClickBarItem("tbEdit");
            // The designer caption joins a fixed prefix with the process name, and the designer
            // opens in a new main tab. It receives the process key and a domain id of 360 as
            // custom parameters.
            var designer = Page("BOS_FLowDesigner");
            Assert.Equal("流程设计器-销售订单审批流程", designer.OpenParameter.Caption);
            Assert.Equal(Kingdee.BOS.Core.DynamicForm.ShowType.MainNewTabPage, designer.OpenParameter.OpenStyle.ShowType);
            Assert.Equal("PD001", designer.OpenParameter.CustomParams["pkValue"]);
            Assert.Equal("360", designer.OpenParameter.CustomParams["domainid"]);

            list.ClickBarItem("tbPublish");
            Assert.Equal("PD001", Page("IBPM_Publisher").OpenParameter.CustomParams["procDefId"]);

            // tbShowRef opens the action list filtered to actions run by instances of the selected
            // process, using a pinst alias in the filter text.
            list.ClickBarItem("tbShowRef");
            var actions = (Kingdee.BOS.Core.List.ListShowParameter)Page("IBPM_Action").OpenParameter;
            Assert.Contains("where pinst.FPROCDEFID = 'PD001'", actions.ListFilterParameter.Filter);

            // Double-clicking a row opens the bill for that key in view status, not edit.
            list.DoubleClick("PD002");
            var bill = (Kingdee.BOS.Core.Bill.BillShowParameter)Page("IBPM_ProcDef").OpenParameter;
            Assert.Equal("PD002", bill.PKey);
            Assert.Equal(Kingdee.BOS.Core.Metadata.OperationStatus.VIEW, bill.Status);
        }

        [Fact]
        public void ActionListShowsTheProcessesThatRanTheActionWithQuotesDoubled()
        {
            // The action id contains a quote, so the filter built from it must double the quote,
            // as an SQL string literal requires.
            var action = new DynamicObject(new DynamicObjectType("IBPM_Action"));
            action["Id"] = "A'9";
            DataStore.Save("IBPM_Action", action);
            var list = OpenList("IBPM_Action");
            list.ClickBarItem("tbShowRef");
            Assert.Contains("message [IBPM_Action] 请从列表选中一个流程策略", Log);

            list.Select("A'9");
            list.ClickBarItem("tbShowRef");
            var procDefs = (Kingdee.BOS.Core.List.ListShowParameter)Page("IBPM_ProcDef").OpenParameter;
            Assert.Contains("WHERE ainst.FACTIONID = 'A''9'", procDefs.ListFilterParameter.Filter);
            // The referenced processes open as a modal list.
            Assert.Equal(Kingdee.BOS.Core.DynamicForm.ShowType.Modal, procDefs.OpenStyle.ShowType);
        }

        [Fact]
        public void SavedProcessRefreshesTheListOpensItsDesignerAndCloses()
        {
            var list = OpenList("IBPM_ProcDef");
            // tbNew opens an empty bill. Once saved, the bill closes itself, asks the list to
            // refresh, and opens the designer for the new key with the list as its parent.
            list.ClickBarItem("tbNew");
            var bill = (BillView)Page("IBPM_ProcDef");
            bill.SetValue("FName", "采购审批");
            bill.Save();

            Assert.True(bill.IsClosed);
            Assert.Contains("Refresh", list.Actions);
            var designer = Page("BOS_FLowDesigner");
            Assert.Equal("流程设计器-采购审批", designer.OpenParameter.Caption);
            Assert.Equal(bill.Model.GetPKValue().ToString(), designer.OpenParameter.CustomParams["pkValue"]);
            Assert.Same(list, designer.ParentView);
        }

        [Fact]
        public void ClosingTheProcessBillCancelsTheDialog()
        {
            var bill = OpenBill("IBPM_ProcDef", "PD001");
            bill.CloseOperation();
            // Closing the bill directly ends with a Cancel result and, unlike a save, opens no
            // designer.
            Assert.Equal(Kingdee.BOS.Core.DynamicForm.MessageBoxResult.Cancel, bill.DialogResult);
            Assert.Null(Page("BOS_FLowDesigner"));
        }

        [Fact]
        public void PublishingSavesTheNextDisabledVersionWithTheProcessXml()
        {
            // procDefId fills a disabled process field, and the proposed version is 2 because
            // version 1 already exists, as the repeat test below relies on.
            var publisher = Open("IBPM_Publisher", ("procDefId", "PD001"));
            Assert.Equal("PD001", ((DynamicObject)publisher.Model.GetValue("FProcDefId"))["Id"]);
            Assert.Equal("2", publisher.Model.GetValue("FVersion"));
            Assert.False(publisher.GetControl("FProcDefId").Enabled);

            publisher.SetValue("FDescription", "第二版");
            publisher.ClickBarItem("tbSave");

            Assert.True(publisher.IsClosed);
            // The new version copies PD001's process and designer XML and starts disabled with
            // EnableStatus 0. It records the description and the current user as creator, and the
            // publisher closes on success.
            var saved = DataStore.Table("IBPM_ProcVersion").Single(v => (string)v["Version"] == "2");
            Assert.Equal("PD001", saved["ProcDefId"]);
            Assert.Equal("<ProcessDefinition Id=\"PD001\"/>", saved["DefinitionXml"]);
            Assert.Equal("<Designer Id=\"PD001\"/>", saved["DesignerXml"]);
            Assert.Equal("0", saved["EnableStatus"]);
            Assert.Equal("第二版", saved["Description"].ToString());
            Assert.Equal(FormRuntime.Context.UserId, saved["CreatorId"]);
        }

        [Fact]
        public void PublishingRefusesARepeatedVersionAndAMissingProcess()
        {
            var publisher = Open("IBPM_Publisher", ("procDefId", "PD001"));
            // Version 1 already exists, so the save is refused with an error and the page stays
            // open.
            publisher.SetValue("FVersion", "1");
            publisher.ClickBarItem("tbSave");
            Assert.Contains("error [IBPM_Publisher] 版本号重复", Log);

            // A process id with no definition is refused the same way, and neither refusal adds a
            // row.
            var missing = Open("IBPM_Publisher", ("procDefId", "PD404"));
            missing.ClickBarItem("tbSave");
            Assert.Contains("error [IBPM_Publisher] 没找到流程定义", Log);
            Assert.False(publisher.IsClosed || missing.IsClosed);
            Assert.Single(DataStore.Table("IBPM_ProcVersion"));

            // tbQuit closes the page without saving.
            missing.ClickBarItem("tbQuit");
            Assert.True(missing.IsClosed);
        }
    }
}
