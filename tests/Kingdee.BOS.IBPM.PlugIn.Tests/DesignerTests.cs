using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.IBPM.Core;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The designer's flow, line, service node and handler node settings and its container: IBPM_D_Flow, IBPM_D_Line, IBPM_D_ServiceNode, IBPM_D_HandlerNode, IBPM_D_Container.</summary>
    public class DesignerTests : RuntimeTest
    {
        /// <summary>
        /// Designer pages take and return their elements as base64 from IBPMSerializer.
        /// </summary>
        private static string Serialize(object element) => new IBPMSerializer().SerializeToBase64(element);

        private static T Returned<T>(DynamicFormView page) => new IBPMSerializer().DeserializeFromBase64<T>((string)page.ReturnData);

        [Fact]
        public void FlowSettingsReturnTheEditedFlow()
        {
            var flow = new FlowElement { DisplayName = new LocaleValue("Order flow", 1033), Description = new LocaleValue("旧"), Config = new FlowConfig { Cron = "0 0 8 * * ?" } };
            var page = Open("IBPM_D_Flow", ("inputData", Serialize(flow)));
            Assert.Equal("Order flow", page.Model.GetValue("FDisplayName").ToString());
            // FTitle carries the flow's cron.
            Assert.Equal("0 0 8 * * ?", page.Model.GetValue("FTitle"));

            page.SetValue("FDisplayName", "订单流程");
            page.SetValue("FDescription", "新");
            page.SetValue("FTitle", "0 0 9 * * ?");
            page.ClickBarItem("tbSave");

            Assert.True(page.IsClosed);
            var saved = Returned<FlowElement>(page);
            Assert.Equal("新", saved.Description.ToString());
            Assert.Equal(new[] { "Order flow", "订单流程" }, new[] { saved.DisplayName[1033], saved.DisplayName[2052] });
            Assert.Equal("0 0 9 * * ?", saved.Config.Cron);
        }

        [Fact]
        public void LineSettingsReturnTheConditionOrRefuseWithoutOne()
        {
            var line = new LineElement { LineId = "L1", DisplayName = new LocaleValue("通过"), ConditionId = "9001", FormId = "SAL_SaleOrder" };
            var page = Open("IBPM_D_Line", ("inputData", Serialize(line)));
            Assert.Equal("L1", page.Model.GetValue("FLineId"));
            // This line has a ConditionId, and the FTabCondition tab stays hidden.
            Assert.False(page.GetControl("FTabCondition").Visible);

            // Saving without a condition logs the message and leaves the page open.
            page.SetValue("FConditionId", null);
            page.ClickBarItem("tbSave");
            Assert.Contains("error [IBPM_D_Line] 请选择条件", Log);
            Assert.False(page.IsClosed);

            page.SetValue("FConditionId", "9001");
            page.ClickBarItem("tbSave");
            var saved = Returned<LineElement>(page);
            Assert.Equal("9001", saved.ConditionId);
            // Saving also fills TransitionCondition, which the input element did not carry.
            Assert.NotNull(saved.TransitionCondition);
        }

        [Fact]
        public void ServiceNodeReturnsItsActionOrRefusesWithoutOne()
        {
            var node = new ServiceNodeElement { NodeId = "N1", DisplayName = new LocaleValue("推送"), ActionId = "A001" };
            var page = Open("IBPM_D_ServiceNode", ("inputData", Serialize(node)));
            Assert.Equal("N1", page.Model.GetValue("FActivityId"));
            Assert.Equal("A001", ((Kingdee.BOS.Orm.DataEntity.DynamicObject)page.Model.GetValue("FActionId"))["Id"]);

            page.F7("FActionId");
            var actions = (Kingdee.BOS.Web.ListView)Page("IBPM_Action");
            Assert.Contains(actions.Rows, r => (string)r["Id"] == "A002");
            actions.ReturnSelected("A002");
            Assert.Equal("A002", ((Kingdee.BOS.Orm.DataEntity.DynamicObject)page.Model.GetValue("FActionId"))["Id"]);

            page.SetValue("FActionId", null);
            page.ClickBarItem("tbSave");
            Assert.Contains("error [IBPM_D_ServiceNode] 请设置动作", Log);
            // A refused save leaves ReturnData null.
            Assert.Null(page.ReturnData);

            page.SetValue("FActionId", "A002");
            page.ClickBarItem("tbSave");
            Assert.Equal("A002", Returned<ServiceNodeElement>(page).ActionId);
        }

        [Fact]
        public void HandlerNodeTakesItsReceiversBackFromTheParticipantDesigner()
        {
            var node = new HandlerNodeElement { NodeId = "N2", ActionId = "A001", Receivers = new List<IMember> { new UserMember { Id = "1001" }, new RoleMember { Id = "2001" } } };
            var page = Open("IBPM_D_HandlerNode", ("inputData", Serialize(node)));
            // The participant designer opens inside the FTabParticipant tab, loaded with the
            // node's receivers; user 1001 shows as 张三.
            var participants = Page("IBPM_D_Participant");
            Assert.Equal("FTabParticipant", participants.OpenParameter.OpenStyle.TagetKey);
            Assert.Equal("张三", ((Kingdee.BOS.Orm.DataEntity.DynamicObject)participants.Model.GetValue("FUserId", 0))["Name"]);

            participants.CreateNewEntryRow("FEntityUser");
            participants.SetValue("FUserId", "1002", 1);
            page.ClickBarItem("tbSave");

            var receivers = Returned<HandlerNodeElement>(page).Receivers;
            // Users come before roles, so the added user 1002 lands ahead of role 2001. Each
            // member keeps its type.
            Assert.Equal(new[] { "1001", "1002", "2001" }, receivers.ConvertAll(m => m.Id));
            Assert.IsType<RoleMember>(receivers[2]);
            Assert.Equal("User", receivers[0].ParticipantTypeId);
        }

        [Fact]
        public void ContainerShowsTheDesignerAndHandsItsReturnToTheOpener()
        {
            var flow = new FlowElement { DisplayName = new LocaleValue("订单流程") };
            // Container input is "FORMID#payload", serialized as a JSON string.
            string input = KDObjectConverter.SerializeObject("IBPM_D_Flow#" + Serialize(flow));
            var container = Open("IBPM_D_Container", ("inputData", input));
            // The container's title is that of the form it hosts.
            Assert.Equal("流程设置", container.Title.ToString());
            var inner = Page("IBPM_D_Flow");
            Assert.Equal("FPanelContainer", inner.OpenParameter.OpenStyle.TagetKey);

            // Saving the inner form closes the container with OK and hands on the inner form's
            // return.
            inner.ClickBarItem("tbSave");
            Assert.True(container.IsClosed);
            Assert.Equal(MessageBoxResult.OK, container.DialogResult);
            Assert.Equal("订单流程", Returned<FlowElement>(container).DisplayName.ToString());

            var cancelled = Open("IBPM_D_Container", ("inputData", input));
            // Cancelling the inner form gives Cancel to the container's opener.
            Page("IBPM_D_Flow").ClickBarItem("tbCancel");
            Assert.Equal(MessageBoxResult.Cancel, cancelled.DialogResult);
        }

        [Fact]
        public void ContainerOfAnUnknownFormSaysSoAndCloses()
        {
            // A form id with no metadata logs the message, then closes with Cancel.
            var container = Open("IBPM_D_Container", ("inputData", KDObjectConverter.SerializeObject("IBPM_D_Nothing#x")));
            Assert.Contains("error [IBPM_D_Container] 读取元数据失败！", Log);
            Assert.Equal(MessageBoxResult.Cancel, container.DialogResult);
            Assert.True(container.IsClosed);
        }
    }
}
