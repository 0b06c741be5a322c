/*
 * Drives the process manager pages through the runtime host from RuntimeTest. It checks which
 * child pages they open, in which panels, and that closing the manager closes all of them. It also
 * runs ActionHelper.FixActionCondition against the example data and reads back the action and
 * entry rows with SQL. Each test depends on the base constructor having reset the host and
 * reloaded the data beforehand.
 */
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.IBPM.PlugIn.Helper;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The process manager centre, IBPM_ProcManager, its instance frame and lists, IBPM_PMProcInstFrame, IBPM_PMProcInst and IBPM_PMProcInstEnd, and ActionHelper fixing an action's conditions.</summary>
    public class ManagerTests : RuntimeTest
    {
        [Fact]
        public void ManagerShowsInstancesAndLogAndClosesItsPages()
        {
            // Opening the manager alone is expected to open the frame and both instance lists, so
            // the Page lookups below find them without any clicks.
            var manager = Open("IBPM_ProcManager");
            Assert.Equal(new[] { "FPanelProcInst", "FPanelLog" }, manager.GetControl<TreeView>("FTreeView").Nodes.Select(n => n.id));
            var frame = Page("IBPM_PMProcInstFrame");
            // TagetKey, spelled as the platform spells it, is the panel that hosts a child page.
            // The frame sits in the manager's instance panel, and the two lists sit in the frame's
            // running and completed panels.
            Assert.Equal("FPanelProcInst", frame.OpenParameter.OpenStyle.TagetKey);
            Assert.Equal("FPanelProcInstRunning", Page("IBPM_PMProcInst").OpenParameter.OpenStyle.TagetKey);
            Assert.Equal("FPanelProcInstCompleted", Page("IBPM_PMProcInstEnd").OpenParameter.OpenStyle.TagetKey);
            Assert.IsType<ListView>(Page("IBPM_PMProcInst"));

            // The log list only appears after its tree node is clicked, and switching nodes flips
            // which of the two panels is visible.
            manager.ClickTreeNode("FTreeView", "FPanelLog");
            Assert.IsType<ListView>(Page("IBPM_Log"));
            Assert.False(manager.GetControl("FPanelProcInst").Visible);
            Assert.True(manager.GetControl("FPanelLog").Visible);
            manager.ClickTreeNode("FTreeView", "FPanelProcInst");
            Assert.True(manager.GetControl("FPanelProcInst").Visible);
            // Going back to the instance node must reuse the frame rather than open a second one,
            // hence exactly one page with that form id.
            Assert.Single(FormRuntime.Pages.Values, v => v.OpenParameter.FormId == "IBPM_PMProcInstFrame");

            manager.Close();
            // Closing the manager must cascade to every child. Page returns null here because it
            // only searches FormRuntime.Pages, which no longer holds closed pages.
            Assert.True(frame.IsClosed && Page("IBPM_Log") == null && Page("IBPM_PMProcInst") == null && Page("IBPM_PMProcInstEnd") == null);
        }

        [Fact]
        public void InstanceListToolbarChangesNothing()
        {
            var list = OpenList("IBPM_PMProcInst");
            list.Select("1", "2");
            // Pause, abort, resume and both view buttons are pressed with two rows selected. The
            // test expects no error and exactly one log line in total, so none of these buttons
            // may fail or add to the log.
            foreach (string item in new[] { "tbPause", "tbAbort", "tbResume", "tbViewProcess", "tbBillView" })
            {
                list.ClickBarItem(item);
            }
            Assert.Empty(Errors);
            Assert.Single(Log);
        }

        [Fact]
        public void FixActionConditionCreatesTheMissingConditionsOfTheAction()
        {
            var page = OpenList("IBPM_Action");
            // FixActionCondition takes the list's first plug-in as its host and the action id. The
            // rows are then read straight from the tables to see what it wrote.
            ActionHelper.FixActionCondition(page.FormPlugIns.First(), "A001");

            var action = DBServiceHelper.ExecuteDynamicObject(null, "SELECT FSTARTCONDITIONID FROM T_IBPM_ACTION WHERE FID = 'A001'").Single();
            var entries = DBServiceHelper.ExecuteDynamicObject(null, "SELECT FENTRYID, FCONDITIONID, FCOMPLETECONDITION FROM T_IBPM_ACTIONENTRY WHERE FID = 'A001' ORDER BY FENTRYID");
            // New conditions are recognised by their tmp_ name prefix. A001 needs three, all
            // targeting the sales order form. The action's start condition and the first entry's
            // condition and complete condition must each point at one of them.
            var conditions = DataStore.Table("IBPM_Condition").Where(c => c["Name"].ToString().StartsWith("tmp_")).ToList();
            Assert.Equal(3, conditions.Count);
            Assert.All(conditions, c => Assert.Equal("SAL_SaleOrder", ((Kingdee.BOS.Orm.DataEntity.DynamicObject)c["TagetForm"])["Id"]));
            var ids = conditions.Select(c => System.Convert.ToInt64(c["Id"])).ToList();
            Assert.Contains(System.Convert.ToInt64(action["FSTARTCONDITIONID"]), ids);
            Assert.Contains(System.Convert.ToInt64(entries[0]["FCONDITIONID"]), ids);
            Assert.Contains(System.Convert.ToInt64(entries[0]["FCOMPLETECONDITION"]), ids);
            // The second entry keeps 0 in both condition columns.
            Assert.Equal(0L, entries[1]["FCONDITIONID"]);
            Assert.Equal(0L, entries[1]["FCOMPLETECONDITION"]);
        }

        [Fact]
        public void FixActionConditionThrowsTheMessagesOfAFailedSave()
        {
            // A404 names a form id that does not exist, so saving a condition for it fails
            // validation.
            DBServiceHelper.Execute(null, "INSERT OR REPLACE INTO T_IBPM_ACTION (FID, FFORMID, FSTARTCONDITIONID) VALUES ('A404', 'NO_SUCH_FORM', 0)");
            var page = OpenList("IBPM_Action");
            // The failed save surfaces as a KDException carrying the save's validation message.
            // The start condition stays 0, so nothing is written back after the failure.
            var error = Assert.Throws<KDException>(() => ActionHelper.FixActionCondition(page.FormPlugIns.First(), "A404"));
            Assert.Contains("字段“业务对象”是必录项", error.Message);
            Assert.Equal(0L, DBServiceHelper.ExecuteDynamicObject(null, "SELECT FSTARTCONDITIONID FROM T_IBPM_ACTION WHERE FID = 'A404'").Single()["FSTARTCONDITIONID"]);
        }
    }
}
