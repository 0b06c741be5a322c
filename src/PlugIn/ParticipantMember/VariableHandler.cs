/*
 * Handles participants given by process variables and keeps them either in the inherited _members
 * list or in rows of the FEntityPartipantVariable entry of an open view. Every view-based method
 * walks the entry rows and skips rows whose FVariableKey is blank, so blank rows never count as
 * members. SetReceivers stores the members in _members and, when a view is given, rebuilds the
 * entry from them, looking up each variable's current name in ParticipantTypeInfos, which must be
 * assigned before that call. Members built here carry ParticipantType.None and an empty referenced
 * form id.
 */
namespace Kingdee.BOS.IBPM.PlugIn.ParticipantMember
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.IBPM.Model;
    using Kingdee.BOS.IBPM.Model.Element;
    using Kingdee.BOS.IBPM.PlugIn.Designer;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 变量参与人的处理程序
    /// </summary>
    public class VariableHandler : BaseHandler<VariableMember>, IComplexMemberHandler
    {
        internal const string VariableMembersFormId = "WF_D_VariableMembers";
        internal const string CombinationVariableFormId = "WF_D_ProcessContext";
        internal const string ENTITYKEY = "FEntityPartipantVariable";

        /// <summary>
        /// 判断是否简单成员，变量参与人不是简单成员，不能设置为协办人
        /// </summary>
        public override bool SimpleMember => false;

        /// <summary>
        /// 批量设置表单
        /// </summary>
        public override string BatchSettingFormId => VariableMembersFormId;

        /// <summary>
        /// 组合设置表单
        /// </summary>
        public override string CombinationFormId => CombinationVariableFormId;

        /// <summary>
        /// 成员单据体标识
        /// </summary>
        public override string EntityKey => ENTITYKEY;

        /// <summary>
        /// 变量Key标识
        /// </summary>
        public override string FieldKey => "FVariableKey";

        /// <summary>
        /// 变量Name标识
        /// </summary>
        public string NameFieldKey => "FVariableName";

        /// <summary>
        /// 用于保存参与人类型信息
        /// </summary>
        internal List<ParticipantTypeInfo> ParticipantTypeInfos { get; set; }

        /// <summary>
        /// 获取所有接受者成员
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public override List<IMember> GetReceivers(IDynamicFormView view)
        {
            List<IMember> members = new List<IMember>();
            // With no view, a new list holding the stored members is returned, so callers can
            // change it without altering _members.
            if (view == null)
            {
                members.AddRange(_members);
                return members;
            }
            var rowCount = view.Model.GetEntryRowCount(this.EntityKey);
            for (int i = 0; i < rowCount; i++)
            {
                // Rows with a blank variable key are skipped, and a name is read only for rows
                // that have a key.
                var id = ObjectUtils.Object2String(view.Model.GetValue(this.FieldKey, i));
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(id))
                {
                    continue;
                }
                var name = ObjectUtils.Object2String(view.Model.GetValue(this.NameFieldKey, i));
                string refFormId = string.Empty;
                // The participant type and referenced form are not resolved from the variable, so
                // each member built here gets None and an empty form id.
                ParticipantType participantType = ParticipantType.None;
                members.Add(new VariableMember()
                {
                    Id = id,
                    Name = name,
                    ParticipantType = participantType,
                    RefBDFormId = refFormId
                });
            }
            return members;
        }

        /// <summary>
        /// 获取接受者实体行数
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public override int GetEntityRowCount(IDynamicFormView view)
        {
            // Without a view the count is the size of _members; with a view only rows with a
            // non-blank key count, so three rows with one blank key give 2.
            if (view == null)
            {
                return _members.Count;
            }
            var rowCount = view.Model.GetEntryRowCount(this.EntityKey);
            var count = 0;
            for (int i = 0; i < rowCount; i++)
            {
                var id = ObjectUtils.Object2String(view.Model.GetValue(this.FieldKey, i));
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(id))
                {
                    continue;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// 设置接受者成员
        /// </summary>
        /// <param name="view"></param>
        /// <param name="imembers"></param>
        public override void SetReceivers(IDynamicFormView view, IEnumerable<IMember> imembers)
        {
            // _members is replaced even when a view is given, so later calls made without a view
            // see the same members.
            _members.Clear();
            _members.AddRange(imembers);
            if (view == null)
            {
                return;
            }
            var members = imembers.ToArray();
            // Existing rows are removed first so that the entry holds only the new members.
            PlugInHelper.DeleteEntryRows(view, this.EntityKey);
            if (members.Length == 0)
            {
                // An empty member list still leaves one empty row in the entry.
                view.Model.CreateNewEntryRow(this.EntityKey);
            }
            else
            {
                for (int i = 0; i < members.Length; i++)
                {
                    VariableMember member = members[i] as VariableMember;
                    view.Model.CreateNewEntryRow(this.EntityKey);
                    var key = member.Id;
                    var varName = string.Empty;
                    // ParticipantTypeInfos supplies the current variable names; without it the
                    // rebuild stops with an IBPMException.
                    if (this.ParticipantTypeInfos == null)
                    {
                        throw new IBPMException(ResManager.LoadKDString("设计器上下文“FlowDesignContextData”没有初始化！", "002406030017500", SubSystemType.IBPM));
                    }
                    var varInfo = this.ParticipantTypeInfos.FirstOrDefault(m => m.Id == key);
                    if (varInfo != null)
                    {
                        varName = varInfo.Name;
                    }
                    // Matching is by variable key, so a variable that is missing from
                    // ParticipantTypeInfos or has a blank name is dropped with a message instead
                    // of being written.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(varName))
                    {
                        view.ShowMessage(ResManager.LoadKDString("变量参与人所选择变量的名称或编码已经被修改，已去除被修改过的变量！", "002406030017533", SubSystemType.IBPM));
                        continue;
                    }
                    view.Model.SetItemValueByID(this.FieldKey, member.Id, i);
                    view.Model.SetItemValueByID(this.NameFieldKey, varName, i);
                }
            }
        }

        /// <summary>
        /// 为组合参与人设置单据体行信息
        /// </summary>
        /// <param name="memberRow"></param>
        /// <param name="data"></param>
        public override void SetMemberRowValue(CombinationMemberRow memberRow, object data)
        {
            // Only a KeyValuePair<string, string> of variable key and name is accepted; any other
            // data leaves memberRow unchanged.
            if (data == null || !(data is KeyValuePair<string, string>))
            {
                return;
            }
            KeyValuePair<string, string> variable = (KeyValuePair<string, string>)data;
            var refFormId = string.Empty;
            ParticipantType participantType = ParticipantType.None;
            memberRow.Member = new VariableMember()
            {
                Id = variable.Key,
                Name = variable.Value,
                ParticipantType = participantType,
                RefBDFormId = refFormId
            };
            // The remark shown for the combination row is the variable name.
            memberRow.Remark = memberRow.Member.Name;
        }

        /// <summary>
        /// 获取基础数据参与人类型数据
        /// </summary>
        /// <returns></returns>
        public string GetContextDataString()
        {
            // Variable participants supply no context data, so an empty string is returned.
            return string.Empty;
        }

        public override bool CheckParticipant(IDynamicFormView view)
        {
            // Without a view there are no rows to check, and the participant is accepted.
            if (view == null)
            {
                return true;
            }
            var rowCount = view.Model.GetEntryRowCount(this.EntityKey);
            // rowNum numbers only rows that have a key, so the row position in the message skips
            // blank rows.
            var rowNum = 1;
            for (int i = 0; i < rowCount; i++)
            {
                var id = ObjectUtils.Object2String(view.Model.GetValue(this.FieldKey, i));
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(id))
                {
                    continue;
                }
                ParticipantType participantType = ParticipantType.None;
                if (participantType == ParticipantType.None)
                {
                    view.ShowErrMessage
                        (
                        ResManager.LoadKDString("所选上下文的基础资料类型必须为用户、员工、岗位、部门、角色、联系对象",
                        "002406030017536", SubSystemType.IBPM),
                        ResManager.LoadKDString("参与人变量：第", "002406030017539", SubSystemType.IBPM) + rowNum +
                        ResManager.LoadKDString("行找不到参与人变量所选上下文对应的基础资料类型，请重新选择!",
                        "002406030017542", SubSystemType.IBPM)
                        );
                    return false;
                }
                rowNum++;
            }
            return true;
        }
    }
}
