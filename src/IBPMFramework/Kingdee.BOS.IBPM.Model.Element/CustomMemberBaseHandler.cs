/*
 * Serves as the abstract base for custom participant types. It implements IMemberHandler by
 * leaving every member abstract and adds only a settable CustomMemberTypeId, so each subclass
 * supplies the member type, batch setting page, edit view, and the logic that reads, counts,
 * writes and checks receivers.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 自定义参与人类型的处理程序基类
    /// </summary>
    public abstract class CustomMemberBaseHandler : IMemberHandler
    {
        /// <summary>
        /// 自定义参与人类型的标识
        /// </summary>
        public string CustomMemberTypeId { get; set; }

        public abstract Type MemberType { get; }

        public abstract string BatchSettingPageId { get; }

        public abstract IDynamicFormView GetMembersEditView(IDynamicFormView parentView);

        public abstract List<IMember> GetReceivers(IDynamicFormView view);

        public abstract int GetEntityRowCount(IDynamicFormView view);

        public abstract void SetReceivers(IDynamicFormView view, IEnumerable<IMember> imembers);

        public abstract bool CheckParticipant(IDynamicFormView view);
    }
}
