// Stand-in for the Kingdee BOS Cloud platform: Kingdee.BOS.Condition, the custom condition types whose parse classes
// the workflow conditions call.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Condition
{
    /// <summary>How a condition row joins the next one.</summary>
    public enum ConditionLogic
    {
        And = 0,
        Or = 1
    }

    /// <summary>A condition type: a stored row of the condition-type form (BOS_ConditionType) with its parse class.</summary>
    public class ConditionType
    {
        /// <summary>The form id of the condition types.</summary>
        public const string FormId = "BOS_ConditionType";

        private static readonly DynamicObjectType ObjectType = CreateObjectType();

        private readonly DynamicObject _dataEntity;

        public ConditionType(DynamicObject dataEntity)
        {
            _dataEntity = dataEntity ?? throw new ArgumentNullException(nameof(dataEntity));
        }

        /// <summary>The data type of the stored condition types; its name is their form id.</summary>
        public static DynamicObjectType ConditionTypeObjectType => ObjectType;

        /// <summary>The class that parses conditions of this type (the row's "ParseClass").</summary>
        public string ParseClass => System.Convert.ToString(_dataEntity["ParseClass"]);

        public static explicit operator ConditionType(DynamicObject dataEntity) => dataEntity == null ? null : new ConditionType(dataEntity);

        private static DynamicObjectType CreateObjectType()
        {
            var type = new DynamicObjectType(FormId);
            type.RegisterProperty("Id");
            type.RegisterProperty("Name");
            type.RegisterProperty("ParseClass");
            type.RegisterProperty("ObjectTypeId");
            return type;
        }
    }
}
