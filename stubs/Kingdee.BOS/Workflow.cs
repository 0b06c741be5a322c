// Stand-in for the Kingdee BOS Cloud platform: the workflow's variables (Kingdee.BOS.Workflow.Model,
// Kingdee.BOS.Workflow.Enumeration), as the condition expressions list them.
using Kingdee.BOS.Workflow.Enumeration;

namespace Kingdee.BOS.Workflow.Enumeration
{
    /// <summary>Where a variable comes from.</summary>
    public enum VariableScope
    {
        System,
        Process,
        Activity,
        Function
    }
}

namespace Kingdee.BOS.Workflow.Model
{
    /// <summary>A variable a condition expression can use.</summary>
    public class Variable
    {
        public string Name { get; set; }

        public LocaleValue Description { get; set; } = new LocaleValue();

        public VariableScope VariableScope { get; set; }
    }
}
