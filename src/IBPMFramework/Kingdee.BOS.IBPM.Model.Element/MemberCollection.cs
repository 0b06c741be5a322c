using System.Collections.Generic;

namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 参与人成员集合
    /// </summary>
    public class MemberCollection
    {
        /// <summary>
        /// 成员
        /// </summary>
        public List<IMember> Members { get; set; }
    }
}
