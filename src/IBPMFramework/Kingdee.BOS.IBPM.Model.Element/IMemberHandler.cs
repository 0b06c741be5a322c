using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 参与人类型的处理程序
    /// </summary>
    public interface IMemberHandler
    {
        /// <summary>
        /// 该类型成员的类
        /// </summary>
        Type MemberType { get; }

        /// <summary>
        /// 批量设置页面的PageId，为空时成员在参与人设计页面上
        /// </summary>
        string BatchSettingPageId { get; }

        /// <summary>
        /// 编辑成员的页面，为空时使用参与人设计页面
        /// </summary>
        /// <param name="parentView"></param>
        /// <returns></returns>
        IDynamicFormView GetMembersEditView(IDynamicFormView parentView);

        /// <summary>
        /// 获取所有接受者成员
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        List<IMember> GetReceivers(IDynamicFormView view);

        /// <summary>
        /// 获取接受者实体行数
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        int GetEntityRowCount(IDynamicFormView view);

        /// <summary>
        /// 设置接受者成员
        /// </summary>
        /// <param name="view"></param>
        /// <param name="imembers"></param>
        void SetReceivers(IDynamicFormView view, IEnumerable<IMember> imembers);

        /// <summary>
        /// 检查参与人是否合法
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        bool CheckParticipant(IDynamicFormView view);
    }
}
