/*
 * Makes the six participant panels fill their parent while the form's controls are built. Each
 * control whose key matches one of PanelKeys, ignoring case, gets its dock setting set to Fill,
 * and other controls are left untouched.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;
using System.ComponentModel;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    /// <summary>
    /// 参与者的元数据构建插件。
    /// </summary>
    [Description("流程设计-参与人的元数据构建插件。")]
    public class ParticipantOnlyBuilderPlugIn : AbstractDynamicWebFormBuilderPlugIn
    {
        private static string[] PanelKeys = new string[]
        {
            "FPanelUser",
            "FPanelRole",
            "FPanelPost",
            "FPanelReportLine",
            "FPanelDepartment",
            "FPanelVariable"
        };

        /// <summary>
        /// Runs for every control being built; the loop sets the same value again if a key appears
        /// twice.
        /// </summary>
        public override void CreateControl(CreateControlEventArgs e)
        {
            foreach (string panelKey in PanelKeys)
            {
                if (StringUtils.EqualsIgnoreCase(panelKey, e.ControlAppearance.Key))
                {
                    e.Control["dock"] = DockingStyle.Fill;
                }
            }
        }
    }
}
