/*
 * Reacts to finished operations on the process definition form. After a successful save with a
 * non-empty key it refreshes the parent view, or the main page when there is no parent, and opens
 * the process designer editor for that key with the form's FName. It then closes this form. After
 * a successful close it reports Cancel as the dialog result.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.IBPM.Model;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using System.ComponentModel;
using Kingdee.BOS.Core.Base.PlugIn;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    using Core = Kingdee.BOS.Core;
    [HotUpdate]
    [Description("流程设计编辑")]
    public class ProcDefBillPlugIn : AbstractBasePlugIn
    {
        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
            // Failed operations, or those with no result, trigger nothing.
            if (e.OperationResult == null
                || !e.OperationResult.IsSuccess)
            {
                return;
            }

            if (e.Operation.OperationId == FormOperation.Operation_Save)
            {
                string pk = ObjectUtils.Object2String(View.Model.GetPKValue());
                // Without a key there is no saved definition to open in the designer.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pk))
                {
                    return;
                }

                // A form opened without a parent falls back to the main page view; if neither
                // exists nothing is refreshed or opened and the form stays open.
                IDynamicFormView parentView = View.ParentFormView ?? View.GetView(Core.FormConst.MainPageId);
                if (parentView != null)
                {
                    // The display name is read before View.Close so it still comes from this
                    // form's model.
                    string displayName = ObjectUtils.Object2String(this.Model.GetValue("FName"));
                    parentView.Refresh();
                    View.SendDynamicFormAction(parentView);

                    PlugInHelper.ShowProcessDesignerEditor(parentView, pk, displayName);
                    View.Close();
                }
            }
            else if (e.Operation.OperationId == FormOperation.Operation_Close)
            {
                // A close only reports Cancel to the caller and does not refresh or open anything.
                View.SetClientDialogResult(MessageBoxResult.Cancel);
            }
        }
    }
}
