/*
 * Tests the message definition bill and four service-parameter forms. Each form is opened with a
 * BillFormId and, when editing, a ServicePara JSON string, and each returns its settings as JSON.
 * The message parameter form either sits inside the message definition bill, whose save reads it
 * and stores the result, or stands alone and puts its JSON into the main page's session. The other
 * three forms close on tbSave and hand back a two-item string list whose first item is the JSON,
 * which ReturnedJson parses.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.IBPM.Core;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The message definition, IBPM_MessageDef, and the parameters IBPM_SrvParamMessageDef, IBPM_SrvParamStartFlow, IBPM_SrvParamSendMessage and IBPM_SrvParamExecuteOperation.</summary>
    public class ServiceParamTests : RuntimeTest
    {
        /// <summary>
        /// ReturnData of a closed parameter page is a list of two strings, and only the first, the
        /// JSON, is parsed. The count check fails the test if that shape changes.
        /// </summary>
        private static JSONObject ReturnedJson(DynamicFormView page)
        {
            var returned = (List<string>)page.ReturnData;
            Assert.Equal(2, returned.Count);
            return JSONObject.Parse(returned[0]);
        }

        [Fact]
        public void MessageDefinitionStoresWhatItsParameterFormReturns()
        {
            var bill = OpenBill("IBPM_MessageDef", "MD001");
            // Hosted in the bill, the form opens in its participant panel with the bill's form id
            // and saved title. Its own save button is hidden here, but the standalone test below
            // shows it.
            var param = Page("IBPM_SrvParamMessageDef");
            Assert.Equal("FPanelParticipant", param.OpenParameter.OpenStyle.TagetKey);
            Assert.Equal("SAL_SaleOrder", param.OpenParameter.CustomParams["BillFormId"]);
            Assert.Equal("订单{FBillNo}已提交", param.Model.GetValue("FTitle"));
            Assert.False(param.GetMainBarItem("tbSave").Visible);

            param.SetValue("FTitle", "订单{FBillNo}待审核");
            // The participant designer nested in it sets the receiver at row 0, and the bill's
            // save collects both the title and the receiver.
            Page("IBPM_D_Participant").SetValue("FUserId", "1002", 0);
            bill.Save();

            // The definition is stored as JSON in MessageDef. Receivers is a base64 string that
            // IBPMSerializer turns back into a member collection.
            var stored = JSONObject.Parse((string)DataStore.Find("IBPM_MessageDef", "MD001")["MessageDef"]);
            Assert.Equal("订单{FBillNo}待审核", stored["Title"]);
            var receivers = new IBPMSerializer().DeserializeFromBase64<MemberCollection>((string)stored["Receivers"]);
            Assert.Equal("1002", receivers.Members.Single().Id);

            // Changing the bill's form id is not saved yet. It closes the hosted parameter page
            // and opens a new one for SAL_OUTSTOCK.
            bill.SetValue("FFormId", "SAL_OUTSTOCK");
            Assert.Equal("SAL_SaleOrder", ((DynamicObject)DataStore.Find("IBPM_MessageDef", "MD001")["FormId"])["Id"]);
            Assert.True(param.IsClosed);
            Assert.Equal("SAL_OUTSTOCK", Page("IBPM_SrvParamMessageDef").OpenParameter.CustomParams["BillFormId"]);
        }

        [Fact]
        public void MessageParametersOfferTheBillsDynamicTextAndPutTheirJsonIntoTheOpenersSession()
        {
            var param = Open("IBPM_SrvParamMessageDef", ("BillFormId", "SAL_SaleOrder"));
            // Each dynamic text control's PropertyData is an array of field entries whose fourth
            // element is the field key. The title offers FBillNo but not FQty, while the content
            // offers FQty.
            var title = (JSONArray)param.GetControl<WorkflowDynamicText>("FTitle").PropertyData;
            var content = (JSONArray)param.GetControl<WorkflowDynamicText>("FContent").PropertyData;
            Assert.Contains(title, v => (string)((JSONArray)v)[3] == "FBillNo");
            Assert.DoesNotContain(title, v => (string)((JSONArray)v)[3] == "FQty");
            Assert.Contains(content, v => (string)((JSONArray)v)[3] == "FQty");
            Assert.True(param.GetMainBarItem("tbSave").Visible);

            // Save in the standalone form writes its JSON into the main page's session. With no
            // participant chosen, Receivers is an empty string.
            param.SetValue("FChkEmail", true);
            ((IDynamicFormViewService)param).CustomEvents(param.PageId, "Save", "");
            var json = JSONObject.Parse((string)FormRuntime.MainPage.Session["IBPM_SessionName_MessageDef"]);
            Assert.Equal("SAL_SaleOrder", json["FormId"]);
            Assert.Equal(true, json["ChkEmail"]);
            Assert.Equal("", json["Receivers"]);
        }

        [Fact]
        public void StartFlowParametersGoBothWays()
        {
            var page = Open("IBPM_SrvParamStartFlow", ("BillFormId", "SAL_SaleOrder"));
            Assert.Equal("SAL_SaleOrder", ((DynamicObject)page.Model.GetValue("FOBJECTTYPEID"))["Id"]);
            page.SetValue("FProcDefId", "PD001");
            page.SetValue("FProcVerId", "PV001");
            page.ClickBarItem("tbSave");
            Assert.True(page.IsClosed);
            var json = ReturnedJson(page);
            Assert.Equal(new object[] { "SAL_SaleOrder", "PD001", "PV001" }, new[] { json["FormId"], json["ProcDefId"], json["ProcVerId"] });

            // Reopening with the returned JSON as ServicePara restores the saved values. Here the
            // stored FormId wins over the BillFormId passed in.
            var again = Open("IBPM_SrvParamStartFlow", ("BillFormId", "SAL_OUTSTOCK"), ("ServicePara", ((List<string>)page.ReturnData)[0]));
            Assert.Equal("SAL_SaleOrder", ((DynamicObject)again.Model.GetValue("FOBJECTTYPEID"))["Id"]);
            Assert.Equal("PV001", ((DynamicObject)again.Model.GetValue("FProcVerId"))["Id"]);
        }

        [Fact]
        public void SendMessageParametersGoBothWays()
        {
            // Here it is the other way round: the BillFormId SAL_SaleOrder replaces the FormId
            // given in ServicePara, while MessageDefId is kept.
            var page = Open("IBPM_SrvParamSendMessage", ("BillFormId", "SAL_SaleOrder"), ("ServicePara", "{\"FormId\":\"SAL_OUTSTOCK\",\"MessageDefId\":\"MD001\"}"));
            Assert.Equal("SAL_SaleOrder", ((DynamicObject)page.Model.GetValue("FFormId"))["Id"]);
            Assert.Equal("MD001", ((DynamicObject)page.Model.GetValue("FMessageDefId"))["Id"]);
            page.ClickBarItem("tbSave");
            var json = ReturnedJson(page);
            Assert.Equal("SAL_SaleOrder", json["FormId"]);
            Assert.Equal("MD001", json["MessageDefId"]);
        }

        [Fact]
        public void ExecuteOperationOffersTheBillsServiceOperationsAndKeepsCustomParameters()
        {
            // Operation type 8 is given a service invoke class before opening. The combo then
            // offers an empty item followed by the four operations listed below.
            DataStore.Find("BOS_FormOperationType", "8")["ServiceInvokeClass"] = "Kingdee.BOS.App.Core.AuditService";
            var page = Open("IBPM_SrvParamExecuteOperation", ("BillFormId", "SAL_SaleOrder"),
                ("ServicePara", "{\"FormId\":\"SAL_SaleOrder\",\"OperationCode\":\"Submit\",\"CustomParams\":{\"IgnoreWarning\":\"true\"}}"));
            var items = page.GetControl<PrivateComboFieldEditor>("FOperation").ComboItems;
            Assert.Equal(new[] { null, "Save", "Submit", "StartWorkflow", "IBPM_Notify" }, items.Select(i => i.Value));
            Assert.Equal("Submit", page.Model.GetValue("FOperation"));
            // Custom parameters from ServicePara become entry rows, with IgnoreWarning at row 0.
            Assert.Equal("true", page.Model.GetValue("FParamValue", 0));

            // A row added at index 1 is merged into CustomParams alongside the loaded one when the
            // form saves.
            page.CreateNewEntryRow("FEntity");
            page.SetValue("FParamKey", "Remark", 1);
            page.SetValue("FParamValue", "auto", 1);
            page.ClickBarItem("tbSave");
            var json = ReturnedJson(page);
            Assert.Equal("Submit", json["OperationCode"]);
            var custom = (JSONObject)json["CustomParams"];
            Assert.Equal("true", custom["IgnoreWarning"]);
            Assert.Equal("auto", custom["Remark"]);
        }
    }
}
