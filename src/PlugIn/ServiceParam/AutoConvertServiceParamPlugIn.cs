/*
 * Builds the settings form for an automatic push-down service: the user picks a source bill, a
 * target bill, a convert rule, flags and an optional filter, and the plug-in turns these into JSON
 * parameters and a readable summary. BeforeBindData must run before AfterBindData: it loads the
 * push-down targets into _billList and creates _helper, and InitConvertRuleList, called from
 * AfterBindData and on each FTargetFormId change, depends on _helper. InitConvertRuleList fills
 * the rule combo and caches _ruleList, which GetServiceParaDescription later searches.
 * FilterGridHelper binds a filter grid to the source form's filterable fields, and
 * BeforeUpdateValue copies the grid's JSON into FFilterExpression, which the save, describe and
 * reload steps all read.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Convert;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    /// <summary>
    /// 智能业务服务参数_自动下推插件
    /// </summary>
    [Description("智能业务服务参数_自动下推插件")]
    [HotUpdate]
    public class AutoConvertServiceParamPlugIn : ServiceParamBasePlugIn
    {
        /// <summary>
        /// 单据转换列表
        /// </summary>
        private List<ConvertBillElement> _billList;

        /// <summary>
        /// 转换规则列表_根据选择的源单、目标单，自动下推业务对象加载
        /// </summary>
        private List<ConvertRuleElement> _ruleList;

        /// <summary>
        /// 根据单据Id序列化过滤汇总面板
        /// </summary>
        private FilterGridHelper _helper;

		#region Override
		/// <summary>
		/// 绑定数据前
		/// </summary>
		/// <param name="e"></param>
		public override void BeforeBindData(EventArgs e)
        {
			// The source form id comes only from the custom open parameter "BillFormId"; when it
			// is blank, no push-down targets are queried and _billList is an empty list rather
			// than null, so BeforeF7Select can still iterate it.
			string sourceFormId = ObjectUtils.Object2String(this.View.OpenParameter.GetCustomParameter("BillFormId"));
			// step1、加载转换规则列表
			this._billList = ObjectUtils.IsNullOrEmptyOrWhiteSpace(sourceFormId) ?
			new List<ConvertBillElement>() : ConvertServiceHelper.GetConvertBills(this.View.Context, FormOperationEnum.Push, sourceFormId, false);

			// step2、构造过滤汇总面板
			this._helper = new FilterGridHelper(this.View, CommonFilterConst.ControlKey_FilterGrid);
            // _helper must be created before AfterBindData runs, because InitConvertRuleList calls
            // FillFilterGridData on it and would throw on a null helper.
            base.BeforeBindData(e);

			// 源单字段设默认值
			this.Model.SetValue("FSourceFormId", sourceFormId);
		}

        /// <summary>
        /// 绑定数据后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            // Rebuilds the rule combo and filter grid from whatever source and target values the
            // model holds at this point.
            base.AfterBindData(e);
            this.InitConvertRuleList();
        }
		/// <summary>
		/// 字段数据更新
		/// </summary>
		/// <param name="e"></param>
		public override void DataChanged(DataChangedEventArgs e)
		{
			// Only a change of FTargetFormId reloads the rules; a change of FSourceFormId does not
			// trigger a reload here.
			base.DataChanged(e);

            // 更新目标单：根据源单、目标单，重新加载转换规则列表
			if (e.Field.Key.EqualsIgnoreCase("FTargetFormId"))
			{
				this.InitConvertRuleList();
			}
		}
		/// <summary>
		/// 选择基础资料字段，列表过滤
		/// </summary>
		/// <param name="e"></param>
		public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            base.BeforeF7Select(e);

			//目标单只能选择源单可下推的单据
			if (e.FieldKey.EqualsIgnoreCase("FTargetFormId"))
			{
				// Builds an IN list from every push-down target FormID, doubling single quotes so
				// each id stays one SQL string literal; string.Join writes a null id as an empty
				// entry. For targets A and B the filter is FID IN ('A','B').
				string filter = string.Format("FID IN ('{0}')", string.Join("','", _billList.Select(m => m.FormID == null ? null : m.FormID.Replace("'", "''"))));
				// An existing list filter is kept and narrowed with AND instead of being replaced.
				if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.ListFilterParameter.Filter))
				{
					e.ListFilterParameter.Filter = filter;
				}
				else
				{
					e.ListFilterParameter.Filter += " AND " + filter;
				}
			}
		}

        /// <summary>
        /// 初始化转换规则列表
        /// </summary>
        private void InitConvertRuleList()
        {
            // The current rule key is remembered before the field is cleared so it can be restored
            // at the end if the reloaded rules still contain it.
            string ruleKey = ObjectUtils.Object2String(this.View.Model.GetValue("FConvertRuleKey"));
            this.View.Model.SetValue("FConvertRuleKey", null);

            string sourceFormId = null;
            string targetFormId = null;

            // 获取枚举型
            var cboxConvertRuleKey = this.View.GetControl<ComboFieldEditor>("FConvertRuleKey");
            // The combo is emptied first so that, on the early return below, no stale rules from a
            // previous source and target pair remain selectable.
            cboxConvertRuleKey.SetComboItems(new List<EnumItem>());
            // 根据源单、目标单，自动下推业务对象加载时,源单赋值
			DynamicObject sourceForm = this.View.Model.GetValue("FSourceFormId") as DynamicObject;
			if (sourceForm != null)
			{
				sourceFormId = sourceForm["Id"].ToString();
			}
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(sourceFormId))
			{
				// The filter grid is rebuilt only when a source exists, and it is seeded with the
				// saved expression so earlier filter rows reappear.
				this._helper.FillFilterGridData(sourceFormId, ObjectUtils.Object2String(this.View.Model.GetValue("FFilterExpression")));
			}

			DynamicObject targetForm = this.View.Model.GetValue("FTargetFormId") as DynamicObject;
			if (targetForm != null)
			{
				targetFormId = targetForm["Id"].ToString();
			}

			// 源单、目标单必须同时存在
			if (string.IsNullOrWhiteSpace(sourceFormId) || string.IsNullOrWhiteSpace(targetFormId))
            {
                // With either bill missing, the combo stays empty and FConvertRuleKey stays null,
                // while _ruleList keeps whatever it held before.
                return;
            }
			// 根据源单 目标单获取转换规则
			this._ruleList = ConvertServiceHelper.GetConvertRules(this.View.Context, sourceFormId, targetFormId);
			string defaultRuleKey = string.Empty;
			List<EnumItem> resultList = this.GetEnumList(this._ruleList, out defaultRuleKey);

			cboxConvertRuleKey.SetComboItems(resultList);
			// Skip(1) passes over the blank first item. The match is case-sensitive. With rules R1
			// and R2 and a remembered key R2, R2 is kept; with a remembered key R9, the default R1
			// is chosen; with no valid rules, an empty string is set.
			this.View.Model.SetValue("FConvertRuleKey", resultList.Skip(1).Any(m => m.Value == ruleKey) ? ruleKey : defaultRuleKey);
		}

        /// <summary>
        /// 根据转换规则列表获取转换规则键值对
        /// </summary>
        /// <param name="allRules">转换规则列表</param>
        /// <returns></returns>
        private List<EnumItem> GetEnumList(List<ConvertRuleElement> allRules, out string defaultRuleKey)
        {
            List<EnumItem> list = new List<EnumItem>();
            // A blank first item lets the combo show an empty choice; InitConvertRuleList relies
            // on it sitting at index 0.
            list.Add(new EnumItem { Value = string.Empty });

            defaultRuleKey = string.Empty;
            List<ConvertRuleElement> validRules = new List<ConvertRuleElement>();
            if (allRules != null)
            {
                foreach (ConvertRuleElement rule in allRules)
                {
                    // Only the first group-by policy of a rule is examined.
                    ConvertGroupByPolicyElement policy = rule.Policies.FirstOrDefault(p => p is ConvertGroupByPolicyElement) as ConvertGroupByPolicyElement;
                    // 自动下推时，只加载分组方式为“全部合并为一张”或者“按某字段合并”转换规则
                    if (policy == null ||
                        policy.GroupByMode != GroupByMode.NoGroup ||
                        !string.IsNullOrWhiteSpace(policy.GroupByField))
                    {
                        validRules.Add(rule);
                    }
                }
            }

            foreach (ConvertRuleElement rule in validRules)
            {
                // Each item gets its own DynamicObject of EnumItemType, and the rule Id serves as
                // both Value and EnumId, so the stored FConvertRuleKey is the rule Id.
                EnumItem en = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                en.Value = rule.Id;
                en.EnumId = rule.Id;
                // The caption is tagged with the current user's locale id, so only that language
                // carries the rule name.
                en.Caption = new LocaleValue(rule.Name, base.Context.UserLocale.LCID);

                list.Add(en);
            }

            if (validRules.Count > 0)
            {
                // The default is the first valid rule, in the order GetConvertRules returned them.
                defaultRuleKey = validRules[0].Id;
            }

            return list;
        }

        /// <summary>
        /// 获取服务参数数据
        /// </summary>
        /// <returns>服务参数键值对</returns>
        public override JSONObject GetServiceParaData()
        {
            // The keys written here are the same ones SetServiceParaData reads, so saving and
            // reloading round-trips. Unset check boxes are stored as false.
            string sourceFormId = ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(this.Model, "FSourceFormId"));
            string targetFormId = ObjectUtils.Object2String(PlugInHelper.GetBasedataFieldId(this.Model, "FTargetFormId"));

            string convertRuleKey = ObjectUtils.Object2String(this.Model.GetValue("FConvertRuleKey"));
            bool isDraftWhenSaveFailed = ObjectUtils.Object2Bool(this.Model.GetValue("FIsDraftWhenSaveFailed"), false);
            bool isAutoSubmit = ObjectUtils.Object2Bool(this.Model.GetValue("FIsAutoSubmit"), false);
            bool isAutoAudit = ObjectUtils.Object2Bool(this.Model.GetValue("FIsAutoAudit"), false);
            bool hasEntryCondition = ObjectUtils.Object2Bool(this.Model.GetValue("FHasEntryCondition"), false);
            string filterExpression = ObjectUtils.Object2String(this.Model.GetValue("FFilterExpression"));

            JSONObject serviceParaData = new JSONObject();
            serviceParaData.Put("SourceFormId", sourceFormId);
            serviceParaData.Put("TargetFormId", targetFormId);
            serviceParaData.Put("ConvertRuleKey", convertRuleKey);
            serviceParaData.Put("IsDraftWhenSaveFailed", isDraftWhenSaveFailed);
            serviceParaData.Put("IsAutoSubmit", isAutoSubmit);
            serviceParaData.Put("IsAutoAudit", isAutoAudit);
            serviceParaData.Put("HasEntryCondition", hasEntryCondition);
            serviceParaData.Put("FilterExpression", filterExpression);

            return serviceParaData;
        }

        /// <summary>
        /// 获取服务参数描述
        /// </summary>
        /// <returns>服务参数描述</returns>
        public override string GetServiceParaDescription()
        {
            // Every early exit returns an empty string, so a missing source, target or rule, or a
            // rule id absent from _ruleList, yields no description.
            DynamicObject sourceFormDY = this.Model.GetValue("FSourceFormId") as DynamicObject;
            if (sourceFormDY == null)
            {
                return string.Empty;
            }

            DynamicObject targetFormDY = this.Model.GetValue("FTargetFormId") as DynamicObject;
            if (targetFormDY == null)
            {
                return string.Empty;
            }

            string ruleId = ObjectUtils.Object2String(this.Model.GetValue("FConvertRuleKey"));
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId))
            {
                return string.Empty;
            }
            
            // Unlike the restore step in InitConvertRuleList, this lookup ignores case.
            ConvertRuleElement ruleEle = this._ruleList.FirstOrDefault(m => m.Id.EqualsIgnoreCase(ruleId));
            if (ruleEle == null)
            {
                return string.Empty;
            }

            bool isDraftWhenSaveFailed = ObjectUtils.Object2Bool(this.Model.GetValue("FIsDraftWhenSaveFailed"), false);
            bool isAutoSubmit = ObjectUtils.Object2Bool(this.Model.GetValue("FIsAutoSubmit"), false);
            bool isAutoAudit = ObjectUtils.Object2Bool(this.Model.GetValue("FIsAutoAudit"), false);
            bool hasEntryCondition = ObjectUtils.Object2Bool(this.Model.GetValue("FHasEntryCondition"), false);
            string filterExpression = ObjectUtils.Object2String(this.Model.GetValue("FFilterExpression"));

            StringBuilder sbDescription = new StringBuilder();
            sbDescription.AppendLine(ResManager.LoadKDString("自动下推参数如下：","00222901030038985", SubSystemType.BASE));
            // Each bill line shows the Name property followed, in brackets, by the value at
            // property index 0 of the same object.
            sbDescription.AppendFormat(ResManager.LoadKDString("源单：{0}[{1}]", "00222901030038986", SubSystemType.BASE), ObjectUtils.Object2String(sourceFormDY["Name"]), ObjectUtils.Object2String(sourceFormDY[0])).AppendLine();
            sbDescription.AppendFormat(ResManager.LoadKDString("目标单：{0}[{1}]", "00222901030038987", SubSystemType.BASE), ObjectUtils.Object2String(targetFormDY["Name"]), ObjectUtils.Object2String(targetFormDY[0])).AppendLine();
            sbDescription.AppendFormat(ResManager.LoadKDString("转换规则：{0}[{1}]", "00222901030038988", SubSystemType.BASE), ruleEle.Name, ruleEle.Id).AppendLine();
            // The yes and no texts are loaded once and reused for all three flag lines.
            string strYes = ResManager.LoadKDString("是", "00222901030038989", SubSystemType.BASE);
            string strNo = ResManager.LoadKDString("否", "00222901030038990", SubSystemType.BASE);
            sbDescription.AppendFormat(ResManager.LoadKDString("保存失败时自动暂存：{0}", "00222901030038984", SubSystemType.BASE),
                isDraftWhenSaveFailed ? strYes : strNo).AppendLine();
            sbDescription.AppendFormat(ResManager.LoadKDString("保存后自动提交：{0}", "00222901030038991", SubSystemType.BASE),
                isAutoSubmit ? strYes : strNo).AppendLine();
            sbDescription.AppendFormat(ResManager.LoadKDString("保存后自动审核：{0}", "00222901030038992", SubSystemType.BASE),
                isAutoAudit ? strYes : strNo).AppendLine();
            string strHaving = ResManager.LoadKDString("有", "00222901030038993", SubSystemType.BASE);
            string strNone = ResManager.LoadKDString("无", "00222901030038994", SubSystemType.BASE);
            // The entry-condition line appears only when the flag is set, and it reports only
            // whether an expression is present, not its content.
            if (hasEntryCondition)
            {
                sbDescription.AppendFormat("分录条件：{0}", ObjectUtils.IsNullOrEmptyOrWhiteSpace(filterExpression) ? strNone : strHaving).AppendLine();
            }
            return sbDescription.ToString();
        }

        /// <summary>
        /// 设置服务参数数据
        /// </summary>
        /// <param name="jsonObj"></param>
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            // Missing keys fall back to empty strings and false, so partial JSON still loads
            // without an exception.
            jsonObj.TryGetValue("SourceFormId", string.Empty, out string sourceFormId);
            jsonObj.TryGetValue("TargetFormId", string.Empty, out string targetFormId);
            jsonObj.TryGetValue("ConvertRuleKey", string.Empty, out string convertRuleKey);

            jsonObj.TryGetValue("IsDraftWhenSaveFailed", false, out bool isDraftWhenSaveFailed);
            jsonObj.TryGetValue("IsAutoSubmit", false, out bool isAutoSubmit);
            jsonObj.TryGetValue("IsAutoAudit", false, out bool isAutoAudit);
            jsonObj.TryGetValue("HasEntryCondition", false, out bool hasEntryCondition);
            jsonObj.TryGetValue("FilterExpression", string.Empty, out string filterExpression);

            // Source and target are assigned as id strings, not as base-data objects.
            this.Model.SetValue("FSourceFormId", sourceFormId);
            this.Model.SetValue("FTargetFormId", targetFormId);
            this.Model.SetValue("FConvertRuleKey", convertRuleKey);

            this.Model.SetValue("FIsDraftWhenSaveFailed", isDraftWhenSaveFailed);
            this.Model.SetValue("FIsAutoSubmit", isAutoSubmit);
            this.Model.SetValue("FIsAutoAudit", isAutoAudit);
            this.Model.SetValue("FHasEntryCondition", hasEntryCondition);
            this.Model.SetValue("FFilterExpression", filterExpression);


        }

        /// <summary>
        /// 字段值更新前
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            // Only updates to the filter grid control are handled; its value is stored as a JSON
            // string in FFilterExpression, which GetServiceParaData saves and InitConvertRuleList
            // feeds back into the grid.
            if (e.Key.EqualsIgnoreCase(CommonFilterConst.ControlKey_FilterGrid))
            {
                string json = ObjectUtils.Object2String(e.Value);
                // The write is bracketed by BeginIniti and EndIniti, and the two calls must stay
                // paired.
                this.Model.BeginIniti();
                this.Model.SetValue("FFilterExpression", json);
                this.Model.EndIniti();
            }
        }
		#endregion
	}

	/// <summary>
	/// 过滤汇总面板，辅助类方便使用
	/// </summary>
	internal class FilterGridHelper
	{
		#region Properties
		/// <summary>
		/// 视图
		/// </summary>
		private IDynamicFormView View { get; set; }

		/// <summary>
		/// 上下文
		/// </summary>
		private Context Context
		{
			get
			{
				// View is assigned first in the constructor, so Context returns null only if the
				// helper is used without a view.
				if (this.View != null)
				{
					return this.View.Context;
				}
				return null;
			}
		}
		#endregion

		#region Field
		/// <summary>
		/// Filter metadata is fetched once per helper and shared by every filter object that
		/// FillFilterGridData builds.
		/// </summary>
		private FilterMetaData _filterMetaData;

		/// <summary>
		/// Compare types and logic data are taken from the metadata JSON; if a key is absent,
		/// TryGetValue leaves the field null and null is passed to the grid.
		/// </summary>
		private object _compareTypes;

		private object _logicData;

		/// <summary>
		/// 过滤汇总面板控件
		/// </summary>
		private FilterGrid _filterGrid;
		#endregion

		#region Constructor
		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="view"></param>
		/// <param name="ctrlKey">过滤汇总面板控件Key</param>
		public FilterGridHelper(IDynamicFormView view, string ctrlKey)
		{
			// The view must be set before anything else, because both GetControl and the Context
			// property used by InitialFilterMetaData read it.
			this.View = view;
			this._filterGrid = this.View.GetControl<FilterGrid>(ctrlKey);
			this.InitialFilterMetaData(this._filterGrid);
		}
		#endregion

		#region Method
		/// <summary>
		/// 构建过滤汇总面板基础数据
		/// </summary>
		/// <param name="filterGrid"></param>
		private void InitialFilterMetaData(FilterGrid filterGrid)
		{
			this._filterMetaData = CommonFilterServiceHelper.GetFilterMetaData(this.Context, "");
            Dictionary<string, object> jsonData = this._filterMetaData.ToJSONObject();

			jsonData.TryGetValue(CommonFilterConst.JSONKey_CompareTypes, out this._compareTypes);
			jsonData.TryGetValue(CommonFilterConst.JSONKey_Logics, out this._logicData);
			filterGrid.SetCompareTypes(this._compareTypes);
			filterGrid.SetLogicData(this._logicData);
			// The grid's compare types, logic data and AllowAutoList property are set once here,
			// and later fills rely on them.
			filterGrid.SetCustomPropertyValue("AllowAutoList", true);
		}

		/// <summary>
		/// 初始化过滤汇总面板
		/// </summary>
		/// <param name="formId"></param>
		public void FillFilterGridData(string formId, string expression)
		{
			// An empty form id leaves the grid exactly as it was, fields and rows included.
			if (StringUtils.IsEmpty(formId))
			{
                return;
			}
			// Hidden filter fields are included, and entity captions are prefixed to field
			// captions for this grid.
			FormMetadata meta = FormMetaDataCache.GetCachedFormMetaData(this.Context, formId);
            FilterObject filterObject = BuildFilterObject(this.Context,
				meta, this._filterMetaData, true, true);
			InitialFilterGrid(this.Context, this._filterGrid, meta.BusinessInfo, filterObject, expression);
		}

		/// <summary>
		/// 加载过滤汇总面板时，构建SelectEntities
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="filterGrid"></param>
		/// <param name="bizInfo"></param>
		private static void InitialFilterGrid(Context ctx, FilterGrid filterGrid, BusinessInfo bizInfo, FilterObject filterObject, string expression)
		{ 
			// Collects the entity key of every field outside sub-entries; a field with a suffix
			// adds key_suffix, for example FEntity with suffix X gives FEntity_X.
			List<string> lstEntities = new List<string>();
			// 选择字段
			bizInfo.GetFieldList().ForEach(m =>
			{
				if (!(m.Entity is SubEntryEntity))
				{
					if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(m.Suffix))
					{
						lstEntities.Add(m.EntityKey);
					}
					else
					{
						lstEntities.Add(m.EntityKey + "_" + m.Suffix);
					}
				}
			});
			// 去重
			string selectEntity = string.Format(
				"{0},SystemVariables,Variable,",
				string.Join(",", lstEntities.Distinct(StringComparer.OrdinalIgnoreCase)));

			// 面板内加载过滤表达式，同列表下推加载，保证过滤数据一致
			filterObject.SetSelectEntity(selectEntity);
			// The select entity must be set on the filter object before its field list is read and
			// passed to the grid.
			filterGrid.SetFilterFields(filterObject.GetAllFilterFieldList());
			filterGrid.SetSelectEntities(selectEntity);

			if (!string.IsNullOrWhiteSpace(expression))
			{
                // 设计器反序列化之后，在面板内加载已有数据，若表达式中包含隐藏字段，不显示的话导致序列化之后再次保存数据不一致
                //（因为反序列化之后expression中包含隐藏字段，点开过滤汇总面板并未加载显示，导致基于过滤汇总面板的序列化修正集合不修正该隐藏字段序列化之后的缺失）。
                // 直接加载表达式，数据不变
				filterObject.Setting = expression;
				// The saved expression is loaded unchanged; a blank expression leaves the grid's
				// rows untouched.
				filterGrid.SetFilterRows(filterObject.GetFilterRows());
			}
		}

		/// <summary>
		/// 获取过滤表达式无效字段
		/// </summary>
		/// <param name="validFields"></param>
		/// <param name="filterField"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		private static List<FilterField> GetExceptFieldName(JSONArray validFields, FilterField filterField,  string expression)
		{
			// Returns a placeholder FilterField for each field name in the expression that is
			// absent from validFields. Each placeholder copies its editor and compare settings
			// from the template filterField. An empty expression or a null template yields an
			// empty list.
			List<FilterField> filterFields = new List<FilterField>();
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(expression) || filterField == null)
			{
				return filterFields;
			}
			JSONArray expressionArr = JSONArray.Parse(expression);
			if (ListUtils.IsEmpty(expressionArr))
			{
				return filterFields;
			}

			// Each expression element is cast to a dictionary and read by its FieldName key, so
			// the expression must be a JSON array of such objects.
			List<string> expFields = expressionArr.Select(m => ObjectUtils.Object2String((m as Dictionary<string, object>)["FieldName"])).ToList();
			List<string> validFieldNames = validFields.Select(m => ObjectUtils.Object2String(((JSONObject)m)["FieldName"])).ToList();
			// The comparison ignores case. For expression fields A and B with only A valid, one
			// placeholder is created for B on FBILLHEAD, with the not-found text appended to its
			// caption.
			List<string> exceptFields = expFields.Except(validFieldNames, StringComparer.OrdinalIgnoreCase).ToList();
			string notExistFieldDesc = ResManager.LoadKDString("(字段不存在)", "002406030033560", SubSystemType.BASE);
			foreach (string field in exceptFields)
			{
				var filterfield = new FilterField()
				{
					Key = field,
					FieldName = field,
					Caption = new LocaleValue(field + notExistFieldDesc),
					EntityKey = "FBILLHEAD",
					Editor = filterField.Editor,
					CompareGroupID = filterField.CompareGroupID,
					DefaultCompareID = filterField.DefaultCompareID,
					FieldType = filterField.FieldType,
					ElementTypeID = filterField.ElementTypeID
				};
				filterFields.Add(filterfield);
			}
			return filterFields;
		}

		/// <summary>
		/// 判断是否为不支持的字段类型，现有字段类型，UE支持，下推不支持
		/// </summary>
		/// <param name="bizInfo"></param>
		/// <param name="t"></param>
		/// <returns></returns>
		private static bool SupportField(BusinessInfo bizInfo, object t, bool isStandardVer)
		{
			// The element is expected to be a JSONObject holding FieldName. Check boxes are always
			// rejected and organization fields only when isStandardVer is true; a name that
			// resolves to no field passes as supported.
			string fieldKey = ((JSONObject)t)["FieldName"].ToString();
			Field field = bizInfo.GetField(fieldKey);
			if (field is CheckBoxField)
			{
				// 不支持复选框
				return false;
			}
			else if (isStandardVer && field is OrgField)
			{
				// 不支持组织控件
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// 构造过滤器FilterObject
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="sourceFormMetadata"></param>
		/// <param name="filterMetadata"></param>
		/// <param name="isShowFilterHideField">是否显示不能过滤的字段</param>
		/// <returns></returns>
		private static FilterObject BuildFilterObject(Context ctx, FormMetadata sourceFormMetadata, FilterMetaData filterMetadata, bool isShowFilterHideField, bool isAddEntityCaption = false)
		{
			FilterObject filterObject = new FilterObject();
			// The shared filter metadata is attached to each new filter object, and fields are
			// then added one by one from the source form's query fields.
			filterObject.FilterMetaData = filterMetadata;

			QueryInfo queryInfo = new QueryInfo(sourceFormMetadata.BusinessInfo);
			Kingdee.BOS.Core.Metadata.ControlElement.LayoutInfo layoutInfo = sourceFormMetadata.GetLayoutInfo();

			//构造过滤器，只取可过滤的查询字段
			var selectFieldList =
				queryInfo.SelectFields.Where(m => (m.Visible & FieldVisibleType.Filter) == FieldVisibleType.Filter);

			foreach (var selectField in selectFieldList)
			{
				//创建字段过滤
				if (selectField is SelectFlexField)
				{
					continue;
				}

				//获取字段的过滤元数据信息
				var fieldKey = StringUtils.GetString(selectField.Key, 1, ".");

				//字段外观
				var fieldAppearance = layoutInfo.GetFieldAppearance(fieldKey);

				// Fields with no appearance, a proxy appearance or a lookup appearance are
				// skipped.
				if (fieldAppearance == null
					|| fieldAppearance is ProxyFieldAppearance
					|| fieldAppearance is ILookUpField) //暂过滤基础资料控件
				{
					continue;
				}

				// A field hidden from filtering is skipped only when isShowFilterHideField is
				// false; FillFilterGridData passes true, so such fields are kept.
				if (!fieldAppearance.IsFilterVisible() && !isShowFilterHideField)
				{
					continue;
				}

				FilterField filterField;
				// Lookup select fields become FilterLookUpField and carry over the lookup field
				// and its display field name.
				if (selectField is SelectLookUpField)
				{
					// FilterLookUpField
					filterField = new FilterLookUpField();
					((FilterLookUpField)filterField).LookUpField = ((SelectLookUpField)selectField).LookUpField;
					((FilterLookUpField)filterField).SrcFieldName = ((SelectLookUpField)selectField).DispalyFieldName;
				}
				else
				{
					// FilterField
					filterField = new FilterField();
				}
				LocaleValue localeValue = selectField.Caption;
				if (isAddEntityCaption)
				{
					#region Entity
					EntityAppearance entity = null;
					// For a split table, the entity appearance is looked up with the key of its
					// inner entity table.
					if (selectField.EntityTable is SplitEntityTable)
					{
						string entityKey = ((SplitEntityTable)selectField.EntityTable).EntityTable.Key;
						entity = layoutInfo.GetEntityAppearance(entityKey);
					}
					else
					{
                        entity = layoutInfo.GetEntityAppearance(selectField.EntityTable.Key);
                    }

					if (entity != null) {
                        // 实体名称与字段名称组合而成
                        LocaleValue entityFieldCaption = entity.Caption.Clone() as LocaleValue;
						entityFieldCaption.Merger(selectField.Caption, ".", true);
						localeValue = entityFieldCaption;
					}
					#endregion
				}

				filterField.Caption = localeValue;
				filterField.FieldName = selectField.Key;
				filterField.EntityKey = selectField.EntityTable.Key;
				filterField.FieldType = selectField.FieldType;
				// The compare group comes from the field's condition type, and each field gets a
				// newly created filter editor control.
				filterField.CompareGroupID = fieldAppearance.Field.ConditionType;
				filterField.Editor = fieldAppearance.CreateFilterEditorControl();
				filterObject.AddField(filterField);
            }

			// The select entity is cleared here; InitialFilterGrid sets the real list afterwards.
			filterObject.SetSelectEntity("");
			return filterObject;
		}
		#endregion
	}
}
