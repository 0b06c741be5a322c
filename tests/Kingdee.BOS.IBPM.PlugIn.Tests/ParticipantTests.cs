/*
 * Opens the participant designer with a member list placed in the main page's session under
 * IBPM_SessionName_Members, the same key that Save writes back to. The tests check panel switching
 * and the per-type counts shown in the tree node captions. They also check what Save returns and
 * the errors for an empty participant type table and for variable members.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The participant designer, IBPM_D_Participant, its handlers and its builder.</summary>
    public class ParticipantTests : RuntimeTest
    {
        /// <summary>
        /// The members go into the session before Open, so the designer finds them when it loads. A
        /// call with no arguments still stores an empty list.
        /// </summary>
        private static DynamicFormView OpenParticipants(params IMember[] members)
        {
            FormRuntime.MainPage.Session["IBPM_SessionName_Members"] = new List<IMember>(members);
            return Open("IBPM_D_Participant");
        }

        [Fact]
        public void DesignerBindsCountsSwitchesPanelsAndSavesMembersToTheOpener()
        {
            var page = OpenParticipants(new UserMember { Id = "1001" }, new UserMember { Id = "1003" }, new RoleMember { Id = "2002" });
            Assert.Equal(DockingStyle.Fill, page.GetControl("FPanelRole").Properties["dock"]);
            var tree = page.GetControl<TreeView>("FTreeParticipantType");
            Assert.Equal(new[] { "基本参与人", "变量参与人" }, tree.Nodes.ConvertAll(n => n.text));
            // The tree shows two groups by text, and the user panel is selected at the start.
            Assert.Equal("FPanelUser", tree.SelectedNodeId);

            page.ClickTreeNode("FTreeParticipantType", "FPanelRole");
            Assert.True(page.GetControl("FPanelRole").Visible);
            Assert.False(page.GetControl("FPanelUser").Visible);
            // The role caption counts the one role member passed in. RefreshedNodes holds the node
            // text the designer last pushed to the tree.
            Assert.Equal("角色(1)", tree.RefreshedNodes["FPanelRole"].text);

            // Clearing the user at row 1 and raising MemberChanged for the user panel recounts it,
            // so members 1001 and 1003 become one.
            page.SetValue("FUserId", null, 1);
            ((IDynamicFormViewService)page).CustomEvents(page.PageId, "MemberChanged", "FPanelUser");
            Assert.Equal("用户(1)", tree.RefreshedNodes["FPanelUser"].text);

            ((IDynamicFormViewService)page).CustomEvents(page.PageId, "Save", "");
            // Save overwrites the session entry with the remaining members, in order, each with
            // its participant type id.
            var saved = (List<IMember>)FormRuntime.MainPage.Session["IBPM_SessionName_Members"];
            Assert.Equal(new[] { "1001", "2002" }, saved.ConvertAll(m => m.Id));
            Assert.Equal(new[] { "User", "Role" }, saved.ConvertAll(m => m.ParticipantTypeId));

            // A custom event keyed by the tree's own id with an empty event name also recounts, so
            // clearing the role at row 0 gives zero.
            page.SetValue("FRoleId", null, 0);
            ((IDynamicFormViewService)page).CustomEvents("FTreeParticipantType", "", "");
            Assert.Equal("角色(0)", tree.RefreshedNodes["FPanelRole"].text);
        }

        [Fact]
        public void DesignerWithoutParticipantTypesSaysSo()
        {
            DataStore.Table("IBPM_D_ParticipantType").Clear();
            OpenParticipants();
            // With the participant type table emptied, the designer logs an error on open rather
            // than throwing.
            Assert.Contains("error [IBPM_D_Participant] 参与人类型为空。", Log);
        }

        [Fact]
        public void VariableParticipantsAreRefusedAndNotSaved()
        {
            var page = OpenParticipants();
            page.SetValue("FVariableKey", "CurrentUser", 0);
            ((IDynamicFormViewService)page).CustomEvents(page.PageId, "Save", "");
            // A variable key alone is refused on Save. OpenParticipants had put a list under the
            // session key, yet the key is gone afterwards, so the opener is left with no members.
            Assert.Contains(Errors, e => e.Contains("所选上下文的基础资料类型必须为用户、员工、岗位、部门、角色、联系对象"));
            Assert.False(FormRuntime.MainPage.Session.ContainsKey("IBPM_SessionName_Members"));

            // Opening with a variable member fails on load because the designer context it needs
            // was never initialised in this host.
            OpenParticipants(new VariableMember { Id = "CurrentUser" });
            Assert.Contains(Errors, e => e.Contains("设计器上下文“FlowDesignContextData”没有初始化！"));
        }
    }
}
