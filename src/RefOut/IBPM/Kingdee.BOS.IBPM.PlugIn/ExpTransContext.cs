/*
 * Supplies display text for the variables of an expression: ExpTransHelper parses a formula with
 * DynamicText and this context answers each key. Lookups go in order: function descriptions first,
 * then fields of the form's metadata. Base-data sub-properties are named through the lookup form's
 * metadata, and a key that matches nothing is echoed back. Writes are refused.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    internal class ExpTransContext : ExpressionContext
    {
        // 元数据
        private BusinessInfo _info;

        // 上下文
        private Context _ctx;

        // 表达式函数描述
        private Dictionary<string, string> _dctFuncDesc = new Dictionary<string, string>();

        /// <summary>
        /// The getter and setter are bound at construction, so expression evaluation routes through
        /// TryGetValue and TrySetValue.
        /// </summary>
        public ExpTransContext(BusinessInfo info, Context ctx, Dictionary<string, string> dctFuncDesc)
        {
            this._info = info;
            this._ctx = ctx;
            this._dctFuncDesc = dctFuncDesc;
            this.BindGetField(new TryGetValueHandler(this.TryGetValue));
            this.BindSetField(new TrySetValueHandler(this.TrySetValue));
        }

        public override bool TryGetValue(string key, out object value)
        {
            value = string.Empty;

            #region 函数表达式
            // 函数表达式
            if (this._dctFuncDesc != null)
            {
                string funcDesc;
                // A function description wins over a field with the same key.
                if (this._dctFuncDesc.TryGetValue(key, out funcDesc))
                {
                    value = funcDesc;
                    return true;
                }
            }
            #endregion

            // Only the part before the first dot selects the field; for example,
            // "FSupplierId.FNumber" looks up FSupplierId.
            string[] fieldKeys = key.Split('.');
            string fieldKey = fieldKeys != null && fieldKeys.Length > 0 ? fieldKeys[0] : "";
            Element element = this._info.GetElement(fieldKey);
            if (element == null)
            {
                // Unknown keys return themselves with true, so the text shows the raw key instead
                // of failing.
                value = key;
                return true;
            }

            // 用于处理表达式中基础资料字段的二级属性。
            if (element is BaseDataField && fieldKeys.Length > 1)
            {
                // Example: "FSupplierId.FNumber" gives the supplier field's name, a dot and the
                // name of FNumber in the lookup form. If that form or element is not found, the
                // raw property key is kept.
                string property = fieldKeys[1];
                var linkMeta = GetBaseDataFieldLinkInfo(element as BaseDataField);
                if (linkMeta != null)
                {
                    Element propElement = linkMeta.BusinessInfo.GetElement(fieldKeys[1]);
                    if (propElement != null)
                        property = propElement.Name.ToString();
                }
                value = string.Format("{0}.{1}", element.Name.ToString(), property);
                return true;
            }

            // Other fields give their own name; a dotted key on a field that is not base data
            // loses its suffix.
            value = element.Name.ToString();
            return true;
        }

        /// <summary>
        /// Always false: the context only translates.
        /// </summary>
        public override bool TrySetValue(string key, object newValue) => false;

        /// <summary>
        /// Returns null when the field has no lookup object or a blank lookup form id; otherwise it
        /// loads metadata on every call.
        /// </summary>
        private FormMetadata GetBaseDataFieldLinkInfo(BaseDataField baseDataField)
        {
            if (baseDataField.LookUpObject == null)
            {
                return null;
            }
            string formId = baseDataField.LookUpObject.FormId;
            if (string.IsNullOrWhiteSpace(formId))
            {
                return null;
            }
            return (FormMetadata)MetaDataServiceHelper.Load(_ctx, formId, true);
        }
    }
}
