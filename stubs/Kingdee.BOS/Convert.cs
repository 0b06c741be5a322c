// Stand-in for the Kingdee BOS Cloud platform: bill conversion (push) rules (Kingdee.BOS.Core.Metadata.ConvertElement)
// and ConvertServiceHelper over them. The rules are host data: the stored rows of BOS_ConvertRule.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Web;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>The direction of a conversion, seen from the form asked about.</summary>
    public enum FormOperationEnum
    {
        /// <summary>The form is the source: the bills it pushes to.</summary>
        Push
    }
}

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    /// <summary>How a conversion groups the source rows into target bills.</summary>
    public enum GroupByMode
    {
        /// <summary>One target bill per source bill.</summary>
        NoGroup = 0,

        /// <summary>All the source rows merged into one target bill.</summary>
        MergeAll = 1
    }

    /// <summary>A bill that a conversion reaches.</summary>
    public class ConvertBillElement
    {
        public string FormID { get; set; }
    }

    public class ConvertPolicyElement
    {
    }

    /// <summary>The group-by policy of a rule: its mode and the field that source rows are merged by.</summary>
    public class ConvertGroupByPolicyElement : ConvertPolicyElement
    {
        public GroupByMode GroupByMode { get; set; }

        public string GroupByField { get; set; }
    }

    public class ConvertRuleElement
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<ConvertPolicyElement> Policies { get; } = new List<ConvertPolicyElement>();
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    /// <summary>
    /// The conversion rules, read from the stored rows of BOS_ConvertRule:
    /// Id, Name, SourceFormId, TargetFormId, and optionally GroupByMode (0 / "NoGroup", 1 / "MergeAll") and GroupByField.
    /// </summary>
    public static class ConvertServiceHelper
    {
        public const string ConvertRuleFormId = "BOS_ConvertRule";

        /// <summary>
        /// The bills the form converts to (Push: the targets of the rules whose source it is), each once, in the rules' order.
        /// This host has no mobile client, so isMobile changes nothing.
        /// </summary>
        public static List<ConvertBillElement> GetConvertBills(Context ctx, FormOperationEnum operation, string formId, bool isMobile)
        {
            var bills = new List<ConvertBillElement>();
            foreach (DynamicObject row in DataStore.Table(ConvertRuleFormId))
            {
                if (operation == FormOperationEnum.Push && StringUtils.EqualsIgnoreCase(Text(row, "SourceFormId"), formId))
                {
                    string target = Text(row, "TargetFormId");
                    if (!string.IsNullOrWhiteSpace(target) && !bills.Any(b => StringUtils.EqualsIgnoreCase(b.FormID, target)))
                    {
                        bills.Add(new ConvertBillElement { FormID = target });
                    }
                }
            }
            return bills;
        }

        /// <summary>The rules from the source form to the target form, in their stored order.</summary>
        public static List<ConvertRuleElement> GetConvertRules(Context ctx, string sourceFormId, string targetFormId)
        {
            var rules = new List<ConvertRuleElement>();
            foreach (DynamicObject row in DataStore.Table(ConvertRuleFormId))
            {
                if (StringUtils.EqualsIgnoreCase(Text(row, "SourceFormId"), sourceFormId)
                    && StringUtils.EqualsIgnoreCase(Text(row, "TargetFormId"), targetFormId))
                {
                    rules.Add(ToRule(row));
                }
            }
            return rules;
        }

        private static ConvertRuleElement ToRule(DynamicObject row)
        {
            var rule = new ConvertRuleElement { Id = Text(row, "Id"), Name = Text(row, "Name") };
            string mode = Text(row, "GroupByMode");
            string field = Text(row, "GroupByField");
            if (!string.IsNullOrWhiteSpace(mode) || !string.IsNullOrWhiteSpace(field))
            {
                rule.Policies.Add(new ConvertGroupByPolicyElement { GroupByMode = ParseMode(mode), GroupByField = field });
            }
            return rule;
        }

        /// <summary>A mode by its number or its name; none or another means NoGroup.</summary>
        private static GroupByMode ParseMode(string mode)
        {
            return Enum.TryParse(mode?.Trim(), true, out GroupByMode parsed) && Enum.IsDefined(typeof(GroupByMode), parsed) ? parsed : GroupByMode.NoGroup;
        }

        private static string Text(DynamicObject row, string name) => ObjectUtils.Object2String(row[name]);
    }
}
