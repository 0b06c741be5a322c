/*
 * Produces a readable description of a formula by replacing its variable keys with field and
 * function names. CreateContext loads the form's business metadata into an ExpTransContext.
 * TranslateFormula wraps each variable in braces and lets DynamicText resolve them through that
 * context. A description that is already present is returned instead of translating.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    internal static class ExpTransHelper
    {
        public static ExpTransContext CreateContext(Context ctx, string formId, Dictionary<string, string> dctFuncDesc)
        {
            // A blank form id gives a null context, which TranslateFormula turns into an empty
            // LocaleValue.
            if (string.IsNullOrWhiteSpace(formId))
                return null;
            BusinessInfo info = ((FormMetadata)MetaDataServiceHelper.Load(ctx, formId, true)).BusinessInfo;
            return new ExpTransContext(info, ctx, dctFuncDesc);
        }

        /// <summary>
        /// 翻译表达式
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="expContext"></param>
        /// <param name="formula"></param>
        /// <param name="formulaDesc"></param>
        /// <returns></returns>
        public static LocaleValue TranslateFormula(Context ctx, ExpTransContext expContext, string formula, LocaleValue formulaDesc)
        {
            // A non-blank description that already exists is kept, so translation only fills empty
            // ones.
            if (formulaDesc != null && !string.IsNullOrWhiteSpace(formulaDesc.ToString()))
                return formulaDesc;
            if (expContext == null)
                return new LocaleValue();

            // 进行翻译
            string desc = TranslateFormula(expContext, formula);

            // The text is stored under the current user's locale only.
            return new LocaleValue(desc, ctx.UserLocale.LCID);
        }

        #region 通用方法
        /// <summary>
        /// 翻译公式
        /// </summary>
        /// <param name="expContext"></param>
        /// <param name="formula"></param>
        /// <returns></returns>
        private static string TranslateFormula(ExpTransContext expContext, string formula)
        {
            // A blank formula or a missing context gives an empty string.
            if (expContext == null || string.IsNullOrWhiteSpace(formula))
                return "";

            string strFormula = formula;
            string result = formula;
            try
            {
                #region 翻译字段
                // 根据临时键替换要翻译的属性
                string[] fields = CalcExprParser.GetExprVariables(formula);
                // Longer keys are replaced first so that a key containing a shorter one is not
                // broken: with FQtyBase and FQty, FQtyBase becomes ###1### before FQty is
                // replaced. The tokens keep later replacements from hitting text that is already
                // handled.
                List<string> fieldsOrder = fields.OrderByDescending(item => item.Length).ToList();

                Dictionary<string, string> dctTemp = new Dictionary<string, string>();
                int idx = 1;
                foreach (string fieldKey in fieldsOrder)
                {
                    string newToken = $"###{idx}###";
                    dctTemp.Add(newToken, "{" + fieldKey + "}");
                    strFormula = strFormula.Replace(fieldKey, newToken);
                    idx++;
                }
                // 将临时字段替换回原来的字段格式
                foreach (var dct in dctTemp)
                {
                    // Each token turns into {key}, the placeholder form that DynamicText resolves.
                    strFormula = strFormula.Replace(dct.Key, dct.Value);
                }

                // 替换字段信息
                DynamicText dynamicText = new DynamicText(strFormula);
                result = dynamicText.Parse(expContext);
                #endregion
            }
            catch { }
            // If parsing throws, result still holds the untranslated formula.
            return result;
        }
        #endregion
    }
}
