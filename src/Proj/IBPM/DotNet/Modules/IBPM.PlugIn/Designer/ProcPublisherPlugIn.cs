/*
 * Records a new version of a process definition. The definition id arrives as the "procDefId"
 * custom parameter at initialisation. When the form opens in add mode, that id and a version from
 * ProcVersionServiceHelper are prefilled, and the id field is locked. On save, a duplicate version
 * number or a missing flow chart model stops the save with a message. Otherwise a disabled version
 * record is stored with a copy of the current definition and designer XML, and the form closes.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.IBPM.Model;
using Kingdee.BOS.IBPM.ServiceHelper;
using Kingdee.BOS.IBPM.Model.Designer;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
	[Description("流程发布")]
	[HotUpdate]
	public class ProcPublisherPlugIn : AbstractDynamicFormPlugIn
	{
		private string _procDefId;

		public override void OnInitialize(InitializeEventArgs e)
		{
			base.OnInitialize(e);
			// Read once at initialisation. Every later step (prefill, duplicate check, model
			// lookup, saved record) uses this value.
			this._procDefId = ObjectUtils.Object2String(e.Paramter.GetCustomParameter("procDefId"));
		}

		public override void BeforeBindData(EventArgs e)
		{
			base.BeforeBindData(e);
			// Prefill happens only for a new record, so opening the form in any other mode keeps
			// whatever was bound.
			if (this.View.OpenParameter.Status == OperationStatus.ADDNEW)
			{
				this.Model.SetValue("FProcDefId", this._procDefId);
				this.Model.SetValue("FVersion", ProcVersionServiceHelper.GetVersion(base.Context, this._procDefId));
			}
		}

		public override void AfterBindData(EventArgs e)
		{
			base.AfterBindData(e);
			// Locking the field keeps what the user sees matched to _procDefId, which is what is
			// actually saved.
			this.View.GetControl("FProcDefId").Enabled = false;
		}

		public override void BarItemClick(BarItemClickEventArgs e)
		{
			base.BarItemClick(e);
			if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
			{
				this.SaveProcVersion();
				return;
			}
			if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbQuit"))
			{
				this.View.Close();
			}
		}

		private void SaveProcVersion()
		{
			string version = ObjectUtils.Object2String(this.Model.GetValue("FVersion"));
			// The duplicate check runs before the model is loaded. Either failure leaves the
			// dialog open for correction.
			if (ProcVersionServiceHelper.IsExistVersion(base.Context, this._procDefId, version))
			{
				this.View.ShowErrMessage("版本号重复", "", MessageBoxType.Advise);
				return;
			}
			var flowModel = FlowChartServiceHelper.GetModelById(base.Context, this._procDefId);
			if (flowModel == null)
			{
				this.View.ShowErrMessage("没找到流程定义", "", MessageBoxType.Advise);
				return;
			}

			// One database sequence value becomes the key of the new version record.
			string[] sequenceString = DBServiceHelper.GetSequenceString(base.Context, 1);
			// The version is created disabled and takes a snapshot of the definition and designer
			// XML as they stand at save time.
			ProcVersionModel procVersionModel = new ProcVersionModel
			{
				ProcVerId = sequenceString[0],
				ProcDefId = this._procDefId,
				Version = ObjectUtils.Object2String(this.Model.GetValue("FVersion")),
				Description = this.Model.GetValue("FDescription") as LocaleValue,
				EnableStatus = EnableStatus.Disable,
				DefinitionXml = flowModel.DefinitionXml,
				DesignerXml = flowModel.DesignerXml,
				CreatorId = base.Context.UserId,
				CreateDate = TimeServiceHelper.GetSystemDateTime(base.Context)
			};
			BusinessDataServiceHelper.Save(base.Context, procVersionModel.DataEntity);
			// The dialog closes only after a successful save. Neither failure path above reaches
			// this line.
			this.View.Close();
		}
	}
}
