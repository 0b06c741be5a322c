/*
 * Edits a manual-handler node of a process design. SetValue fills the dialog from ElementInfo.
 * AfterBindData hides the condition tab and embeds a participant form. GetValue copies the fields
 * back, requires an action and collects the receivers. Receivers travel through the view session:
 * ShowFormParticipantDesigner stores them before the participant form opens, and GetMembers takes
 * them back after GetValue raises a custom "Save" event on that form. The action helpers resolve
 * an ActionModel, embed its form in the "FActionPanel" container with the node's ActionConfig, and
 * turn that form's return data into this dialog's result before closing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.IBPM.PlugInDefine;
using Kingdee.BOS.IBPM.ServiceHelper;
using Kingdee.BOS.IBPM.Model.Designer;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
	
	[HotUpdate]
	[Description("流程设计-人工服务节点设置插件")]
	public class HandlerNodeDesignerPlugIn : AbstractDesignerPlugIn<HandlerNodeElement>
	{
		/// <summary>
		/// Container key that every embedded action form targets, so a newly opened action form
		/// occupies the same panel as the one before it.
		/// </summary>
		private const string CONST_FActionPanel = "FActionPanel";

		/// <summary>
		/// Session slot for the receiver list. ShowFormParticipantDesigner writes it and GetMembers
		/// empties it.
		/// </summary>
		private const string SessionName_Members = "IBPM_SessionName_Members";

		/// <summary>
		/// Page id of the latest embedded action form, regenerated on each open.
		/// LoadActionDesignerForm uses it to find and close the previous form.
		/// </summary>
		protected string _actionDesignerPageId;

		/// <summary>
		/// Stays empty until AfterBindData embeds the participant form. While it is empty, GetValue
		/// leaves Receivers untouched.
		/// </summary>
		private string _participantPageId;

		public override void BeforeSetItemValueByNumber(BeforeSetItemValueByNumberArgs e)
		{
			base.BeforeSetItemValueByNumber(e);
			// Number entry and the F7 lookup both clear IsShowApproved, so the two ways of filling
			// a base-data field apply the same setting.
			e.IsShowApproved = false;
		}

		public override void BeforeF7Select(BeforeF7SelectEventArgs e)
		{
			base.BeforeF7Select(e);
			e.IsShowApproved = false;
		}

		public override void AfterBindData(EventArgs e)
		{
			base.AfterBindData(e);
			this.View.GetControl("FTabCondition").Visible = false;
			// The participant form is embedded only after binding, which means _participantPageId
			// is set by the time GetValue can run.
			this.ShowFormParticipantDesigner();
		}

		protected override void SetValue()
		{
			this.View.Model.SetValue("FActivityId", this.ElementInfo.NodeId);
			this.View.Model.SetValue("FDisplayName", this.ElementInfo.DisplayName);
			this.View.Model.SetValue("FDescription", this.ElementInfo.Description);
			// A node without an action leaves FActionId blank. The dialog then cannot be confirmed
			// until GetValue finds an action.
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.ElementInfo.ActionId))
			{
				this.View.Model.SetValue("FActionId", this.ElementInfo.ActionId);
			}
		}

		protected override bool GetValue()
		{
			this.ElementInfo.DisplayName = (LocaleValue)this.Model.GetValue("FDisplayName");
			this.ElementInfo.Description = (LocaleValue)this.Model.GetValue("FDescription");
			// With no action chosen, GetValue throws a business exception instead of returning
			// false, and ElementInfo is left with only the name and description updated.
			DynamicObject action = this.Model.GetValue("FActionId") as DynamicObject;
			if (action == null)
			{
				throw new KDBusinessException("?????????", "请设置动作");
			}
			// The id is taken from the first property of the referenced base-data object.
			this.ElementInfo.ActionId = ObjectUtils.Object2String(action[0]);
			IDynamicFormView participantView = ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._participantPageId) ? null : this.View.GetView(this._participantPageId);
			if (participantView != null)
			{
				((IDynamicFormViewService)participantView).CustomEvents(this.View.PageId, "Save", "");
				this.ElementInfo.Receivers = this.GetMembers();
			}
			return true;
		}

		public override void DataChanged(DataChangedEventArgs e)
		{
			base.DataChanged(e);
			StringUtils.EqualsIgnoreCase(e.Field.Key, "FActionId");
		}

		private void LoadActionDesignerForm(string actionId)
		{
			// A missing action produces an advisory message and leaves any embedded action form in
			// place.
			ActionModel actionModel = ActionServiceHelper.GetActionModel(this.Context, actionId);
			if (actionModel == null)
			{
				this.View.ShowErrMessage("无法获取该动作信息，请重新设置动作", "", MessageBoxType.Advise);
				return;
			}
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._actionDesignerPageId))
			{
				IDynamicFormView view = this.View.GetView(this._actionDesignerPageId);
				if (view != null)
				{
					// The old form is closed and its action is pushed to the client before the new
					// form is opened, so the two forms never share the panel.
					view.Close();
					this.View.SendDynamicFormAction(view);
				}
			}
			this.OpenActionDesignerForm(actionModel);
		}

		private void OpenActionDesignerForm(ActionModel actionModel)
		{
			this.ElementInfo.ActionId = actionModel.Id;
			this._actionDesignerPageId = Guid.NewGuid().ToString();
			DynamicFormShowParameter dynamicFormShowParameter = new DynamicFormShowParameter
			{
				FormId = actionModel.FormId,
				PageId = this._actionDesignerPageId
			};
			dynamicFormShowParameter.OpenStyle.ShowType = ShowType.InCurrentForm;
			dynamicFormShowParameter.OpenStyle.TagetKey = CONST_FActionPanel;
			dynamicFormShowParameter.CustomParams.Add("IBPM_ActionConfig", this.ElementInfo.ActionConfig);
			// An empty return from the action form cancels this dialog. Otherwise the dialog
			// reports OK with that data. This dialog closes in both cases.
			this.View.ShowForm(dynamicFormShowParameter, delegate (FormResult r)
			{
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
		/// Produces the same parameters as CreateDynamicFormShowParameter, with no PageId set.
		/// </summary>
		private DynamicFormShowParameter CreateDynamicFormShowParameter2(string formId)
		{
			return new DynamicFormShowParameter
			{
				CustomParams = 
				{
					{
						"IBPM_ActionConfig",
						this.ElementInfo.ActionConfig
					}
				},
				FormId = formId,
				OpenStyle = 
				{
					ShowType = ShowType.InCurrentForm,
					TagetKey = CONST_FActionPanel
				}
			};
		}

		private void ShowFormNodeDesigner()
		{
			ActionModel actionModel = null;
			// A stored ActionId that resolves opens its form directly. Otherwise the user picks an
			// action from a lookup list.
			if (this.ElementInfo != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.ElementInfo.ActionId))
			{
				actionModel = ActionServiceHelper.GetActionModel(this.Context, this.ElementInfo.ActionId);
			}
			if (actionModel != null)
			{
				this.OpenActionForm(actionModel);
				return;
			}
			var listShowParameter = this.CreateListShowParameter();
			this.View.ShowForm(listShowParameter, delegate (FormResult results)
			{
				ListSelectedRowCollection listSelectedRowCollection = results.ReturnData as ListSelectedRowCollection;
				// Only the first selected row counts. A closed lookup or an empty selection gives
				// an empty key and leads to Cancel and Close.
				string primaryKeyValue = ((listSelectedRowCollection != null && listSelectedRowCollection.FirstOrDefault<ListSelectedRow>() != null) ? listSelectedRowCollection.FirstOrDefault<ListSelectedRow>().PrimaryKeyValue : string.Empty);
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(primaryKeyValue))
				{
					ActionModel selectedAction = ActionServiceHelper.GetActionModel(this.Context, primaryKeyValue);
					this.OpenActionForm(selectedAction);
					return;
				}
				this.View.SetClientDialogResult(MessageBoxResult.Cancel);
				this.View.Close();
			});
		}

		private void OpenActionForm(ActionModel action)
		{
			// A null model, for example from a key that no longer resolves, cancels and closes
			// this dialog.
			if (action == null)
			{
				this.View.SetClientDialogResult(MessageBoxResult.Cancel);
				this.View.Close();
				return;
			}
			this.ElementInfo.ActionId = action.Id;
			var dynamicFormShowParameter = this.CreateDynamicFormShowParameter(action.FormId);
			// A new page id is assigned here because CreateDynamicFormShowParameter sets none.
			this._actionDesignerPageId = Guid.NewGuid().ToString();
			dynamicFormShowParameter.PageId = this._actionDesignerPageId;
			this.View.ShowForm(dynamicFormShowParameter, delegate (FormResult r)
			{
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

		private ListShowParameter CreateListShowParameter()
		{
			// Opens modally as a single-select lookup over the "IBPM_Action" form.
			return new ListShowParameter
			{
				Context = base.Context,
				OpenStyle = 
				{
					ShowType = ShowType.Modal
				},
				FormId = "IBPM_Action",
				IsLookUp = true,
				MultiSelect = false
			};
		}

		private DynamicFormShowParameter CreateDynamicFormShowParameter(string formId)
		{
			return new DynamicFormShowParameter
			{
				CustomParams = 
				{
					{
						"IBPM_ActionConfig",
						this.ElementInfo.ActionConfig
					}
				},
				FormId = formId,
				OpenStyle = 
				{
					ShowType = ShowType.InCurrentForm,
					TagetKey = CONST_FActionPanel
				}
			};
		}

		private void ShowFormParticipantDesigner()
		{
			// The session is written before ShowForm so the list is already in place when the
			// participant form opens. Each call makes a fresh page id.
			this.View.Session[SessionName_Members] = this.ElementInfo.Receivers;
			this._participantPageId = Guid.NewGuid().ToString();
			DynamicFormShowParameter dynamicFormShowParameter = new DynamicFormShowParameter();
			dynamicFormShowParameter.CustomParams.Add("IBPM_ActionConfig", this.ElementInfo.ActionConfig);
			dynamicFormShowParameter.FormId = "IBPM_D_Participant";
			dynamicFormShowParameter.PageId = this._participantPageId;
			dynamicFormShowParameter.OpenStyle.ShowType = ShowType.InCurrentForm;
			dynamicFormShowParameter.OpenStyle.TagetKey = "FTabParticipant";
			this.View.ShowForm(dynamicFormShowParameter);
		}

		private List<IMember> GetMembers()
		{
			object members = null;
			// The slot is read, nulled and then removed, so a second call returns null. A value
			// that is not a List<IMember> also comes back as null and would clear Receivers.
			this.View.Session.TryGetValue(SessionName_Members, out members);
			this.View.Session[SessionName_Members] = null;
			this.View.Session.Remove(SessionName_Members);
			return members as List<IMember>;
		}
	}
}
