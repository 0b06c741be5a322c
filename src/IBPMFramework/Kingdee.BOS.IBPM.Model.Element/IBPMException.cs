/*
 * Business exception built from a message alone, with an empty string as the first KDException
 * argument.
 */
namespace Kingdee.BOS.IBPM.Model.Element
{
    /// <summary>
    /// IBPM的业务异常，由运行时作为错误提示显示
    /// </summary>
    public class IBPMException : KDException
    {
        public IBPMException(string message)
            : base(string.Empty, message)
        {
        }
    }
}
