// Stand-in for the Kingdee BOS Cloud platform: a combo field's item, over its data object as the platform's is.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class EnumItem
    {
        public static readonly DynamicObjectType EnumItemType = new DynamicObjectType("EnumItem");

        private readonly DynamicObject _data;

        public EnumItem() : this(new DynamicObject(EnumItemType))
        {
        }

        public EnumItem(DynamicObject data)
        {
            _data = data;
        }

        public string EnumId { get => (string)_data["EnumId"]; set => _data["EnumId"] = value; }

        public string Value { get => (string)_data["Value"]; set => _data["Value"] = value; }

        public LocaleValue Caption { get => (LocaleValue)_data["Caption"]; set => _data["Caption"] = value; }
    }
}
