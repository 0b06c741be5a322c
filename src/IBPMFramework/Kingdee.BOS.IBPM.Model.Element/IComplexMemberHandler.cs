namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// 非简单成员（如变量参与人）的处理程序，不能设置为协办人
    /// </summary>
    public interface IComplexMemberHandler : IMemberHandler
    {
    }
}
