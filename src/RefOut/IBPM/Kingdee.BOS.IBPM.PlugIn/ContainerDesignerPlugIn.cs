/*
 * Acts as a host dialog: it receives a form id and element data, opens that form inside
 * FPanelContainer and passes the form's result back to its own caller. OnInitialize parses the
 * inputData parameter, and AfterBindData checks the form's metadata and opens the inner form only
 * for four designer form ids. When the inner form closes, empty return data means Cancel and
 * anything else means OK with that data. The host closes itself in both cases.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    [Description("流程设计-容器插件")]
    [HotUpdate]
    public class ContainerDesignerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Part of inputData after the first '#'; forwarded unchanged to the inner form.
        /// </summary>
        private string _elementData;
        private string _formId;

        //面板
        private const string PANEL_CONTAINER = "FPanelContainer";


        public override void OnInitialize(InitializeEventArgs e)
        {
            // The parameter is a JSON-encoded string, so it is deserialized once to get the raw
            // text.
            string jsonParam = KDObjectConverter.DeserializeObject<string>(e.Paramter.GetCustomParameter("inputData").ToString());

            // Example: "IBPM_D_Line#abc" gives form id IBPM_D_Line and element data abc. Index 1
            // requires at least one '#', and anything after a second '#' is dropped.
            string[] inputParts = jsonParam.Split('#');

            this._formId = inputParts[0];
            this._elementData = inputParts[1];
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Nothing is opened unless both parts are present.
            if (_elementData == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(_formId))
                return;

            FormMetadata metadata = FormMetaDataCache.GetCachedFormMetaData(this.Context, this._formId);
            if (metadata == null)
            {
                this.View.ShowErrMessage(
                    ResManager.LoadKDString("读取元数据失败！", "002406030017662", SubSystemType.WF),
                    "", MessageBoxType.Notice
                );
                // Missing metadata closes the host with a Cancel result, so the caller gets an
                // answer rather than data.
                this.View.SetClientDialogResult(MessageBoxResult.Cancel);
                this.View.Close();
                return;
            }

            LocaleValue formTitle = metadata.BusinessInfo.GetForm().Name;
            // Any other form id leaves the host open with an empty panel.
            if (StringUtils.EqualsIgnoreCase(this._formId, "IBPM_D_Flow")) {
                ShowFormDesigner(formTitle);
            }
            else if (StringUtils.EqualsIgnoreCase(this._formId, "IBPM_D_Line")) {
                ShowFormDesigner(formTitle);
            }
            else if (StringUtils.EqualsIgnoreCase(this._formId, "IBPM_D_ServiceNode")) {
                ShowFormDesigner(formTitle);
            }
            else if (StringUtils.EqualsIgnoreCase(this._formId, "IBPM_D_HandlerNode")) {
                ShowFormDesigner(formTitle);
            }
        }

        /// <summary>
        /// 显示下级窗口
        /// </summary>
        /// <param name="formTitle"></param>
        private void ShowFormDesigner(LocaleValue formTitle)
        {
            View.SetFormTitle(formTitle);
            DynamicFormShowParameter showParameter = CreateDynamicFormShowParameter(this._formId);
            // The inner form's caption and the host's title both use the name from the form's
            // metadata.
            showParameter.Caption = (string)formTitle;
            this.View.ShowForm(showParameter, delegate (FormResult r)
            {
                // Blank return data counts as a cancel; the host closes after passing on either
                // result.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(r.ReturnData))
                {
                    this.View.SetClientDialogResult(MessageBoxResult.Cancel);
                }
                else
                {
                    this.View.SetClientDialogResult(MessageBoxResult.OK);
                    this.View.SetClientReturnData(r.ReturnData);
                }
                this.View.Close();
            });
        }

        /// <summary>
        /// The element data goes under the same inputData key that the host itself was opened with.
        /// </summary>
        private DynamicFormShowParameter CreateDynamicFormShowParameter(string formId)
        {
            return new DynamicFormShowParameter()
            {
                CustomParams = { { "inputData",this._elementData } },
                FormId = formId,
                OpenStyle = { ShowType = ShowType.InContainer, TagetKey = PANEL_CONTAINER }
            };
        }
    }
}
