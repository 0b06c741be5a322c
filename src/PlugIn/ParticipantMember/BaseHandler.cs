/*
 * Base for participant-type handlers whose members are rows of an entry on the participant page.
 * Each row holds a base-data value: its first property is the member id and its "Name" property is
 * the name. With a view, GetReceivers, GetEntityRowCount and SetReceivers read and rebuild that
 * entry through EntityKey and FieldKey. Without a view they use _members, the list that
 * SetReceivers last stored. SetReceivers refreshes _members before it touches the view, so a later
 * call with a null view sees the same members.
 */
namespace Kingdee.BOS.IBPM.PlugIn.ParticipantMember
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.IBPM.Model.Element;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 流程参与人类型处理程序基类：成员是参与人页面上单据体EntityKey的行，成员内码在基础资料字段FieldKey中
    /// </summary>
    /// <typeparam name="T">成员类型</typeparam>
    public abstract class BaseHandler<T> : IMemberHandler where T : IMember, new()
    {
        /// <summary>
        /// 没有页面时保存的成员
        /// </summary>
        protected List<IMember> _members = new List<IMember>();

        /// <summary>
        /// 成员类型
        /// </summary>
        public Type MemberType => typeof(T);

        /// <summary>
        /// 判断是否简单成员，简单成员可以设置为协办人
        /// </summary>
        public virtual bool SimpleMember => true;

        /// <summary>
        /// 批量设置表单
        /// </summary>
        public abstract string BatchSettingFormId { get; }

        /// <summary>
        /// 批量设置页面的PageId，成员在参与人设计页面上，为空
        /// </summary>
        public string BatchSettingPageId => null;

        /// <summary>
        /// 组合设置表单
        /// </summary>
        public abstract string CombinationFormId { get; }

        /// <summary>
        /// 成员单据体标识
        /// </summary>
        public abstract string EntityKey { get; }

        /// <summary>
        /// 成员基础资料字段标识
        /// </summary>
        public abstract string FieldKey { get; }

        /// <summary>
        /// 成员基础资料的过滤条件
        /// </summary>
        public virtual string Filter => string.Empty;

        /// <summary>
        /// 编辑成员的页面，返回null时使用参与人设计页面
        /// </summary>
        /// <param name="parentView"></param>
        /// <returns></returns>
        public IDynamicFormView GetMembersEditView(IDynamicFormView parentView)
        {
            // This method is not virtual, and this base returns null from it, so members are
            // edited on the participant design page.
            return null;
        }

        /// <summary>
        /// 获取所有接受者成员
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public virtual List<IMember> GetReceivers(IDynamicFormView view)
        {
            List<IMember> members = new List<IMember>();
            if (view == null)
            {
                // A new list is returned, so callers can add or remove items without changing
                // _members; the member objects themselves are shared.
                members.AddRange(_members);
                return members;
            }
            var rowCount = view.Model.GetEntryRowCount(this.EntityKey);
            for (int i = 0; i < rowCount; i++)
            {
                DynamicObject data = view.Model.GetValue(this.FieldKey, i) as DynamicObject;
                // A row is skipped when its base-data value is empty or gives a null, empty or
                // blank id; e.g. three rows with the middle one blank give two members.
                var id = data == null ? null : ObjectUtils.Object2String(data[0]);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(id))
                {
                    continue;
                }
                // Each member is a new T with only Id and Name set; ParticipantTypeId stays unset.
                members.Add(new T()
                {
                    Id = id,
                    Name = ObjectUtils.Object2String(data["Name"])
                });
            }
            return members;
        }

        /// <summary>
        /// 获取接受者实体行数
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public virtual int GetEntityRowCount(IDynamicFormView view)
        {
            if (view == null)
            {
                return _members.Count;
            }
            // Counts the rows with a non-empty base-data value without building members.
            var rowCount = view.Model.GetEntryRowCount(this.EntityKey);
            var count = 0;
            for (int i = 0; i < rowCount; i++)
            {
                DynamicObject data = view.Model.GetValue(this.FieldKey, i) as DynamicObject;
                if (data == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(data[0]))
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
        public virtual void SetReceivers(IDynamicFormView view, IEnumerable<IMember> imembers)
        {
            // The input is copied before _members is cleared, so passing _members itself still
            // works; a null imembers throws here.
            var members = imembers.ToArray();
            _members.Clear();
            _members.AddRange(members);
            if (view == null)
            {
                return;
            }
            // SetItemValueByID below writes members[i].Id into row i. That matches the row just
            // created only if the entry is empty after this deletion.
            PlugInHelper.DeleteEntryRows(view, this.EntityKey);
            if (members.Length == 0)
            {
                // An empty member list still leaves one blank row in the entry.
                view.Model.CreateNewEntryRow(this.EntityKey);
                return;
            }
            for (int i = 0; i < members.Length; i++)
            {
                view.Model.CreateNewEntryRow(this.EntityKey);
                // Only the id is written; the Name carried by the incoming members is not put on
                // the page.
                view.Model.SetItemValueByID(this.FieldKey, members[i].Id, i);
            }
        }

        /// <summary>
        /// 为组合参与人设置单据体行信息
        /// </summary>
        /// <param name="memberRow"></param>
        /// <param name="data">成员基础资料的数据包</param>
        public virtual void SetMemberRowValue(CombinationMemberRow memberRow, object data)
        {
            // Data that is not a DynamicObject, null included, leaves memberRow unchanged.
            DynamicObject dataObject = data as DynamicObject;
            if (dataObject == null)
            {
                return;
            }
            memberRow.Member = new T()
            {
                Id = ObjectUtils.Object2String(dataObject[0]),
                Name = ObjectUtils.Object2String(dataObject["Name"])
            };
            // The remark is simply the member's name.
            memberRow.Remark = memberRow.Member.Name;
        }

        /// <summary>
        /// 检查参与人是否合法
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public virtual bool CheckParticipant(IDynamicFormView view)
        {
            // Every participant passes unless a subclass overrides this check.
            return true;
        }
    }
}
