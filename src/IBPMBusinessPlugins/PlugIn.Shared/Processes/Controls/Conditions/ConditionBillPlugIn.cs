/*
 * Runs the edit form where a user defines a business condition for a chosen target form. The
 * condition has three parts: a filter grid of field comparisons, a free-text expression built from
 * a tree of variables, bill fields and functions, and a grid of reusable custom condition rows.
 * OnLoad prepares the shared filter metadata and the comparisons the grid may use. AfterBindData,
 * or a change of target form, then calls LoadCondition, which rebuilds the filter field model, the
 * expression tree and the custom rows for that form. Later events turn filter grid edits into SQL
 * and expression edits into readable text, and BeforeSave serializes the whole rule into
 * FCondition. The _formId, _listFilterModel and _expTransContext fields carry state between
 * events, so LoadCondition must have run for a form before filter SQL or expression translation
 * can use it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.Condition;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Security;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Base.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.CommonFilter.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Home;
using Kingdee.BOS.Core.DynamicForm.PlugIn.MobileControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Localization;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QingCloud;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Model.CommonFilter;
using Kingdee.BOS.Model.ListFilter;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.IBPM.Model;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    /// <summary>
    /// 智能业务条件定义编辑
    /// </summary>
    [HotUpdate]
    [Description("智能业务条件定义编辑")]
    public class ConditionBillPlugIn : AbstractBasePlugIn
    {
        /// <summary> 单据过滤控件Key </summary>
        private const string ControlKey_FilterGrid = "FFilterGrid";

        public const string KEY_CustomizeExpression = "CustomizeExpression";

        /// <summary>自定义条件单据体标识</summary>
        public const string KEY_EntityCustCondition = "FEntityCustCondition";

        /// <summary>自定义条件类型字段标识</summary>
        public const string KEY_ConditionType = "FConditionType";

        /// <summary>自定义条件名称字段标识</summary>
        public const string KEY_ConditionName = "FConditionName";

        /// <summary>自定义条件标识字段标识</summary>
        public const string KEY_ConditionKey = "FConditionKey";

        /// <summary>自定义条件左括号字段标识</summary>
        public const string KEY_ConditionLeftBracket = "FLeftBracket";

        /// <summary>自定义条件右括号字段标识</summary>
        public const string KEY_ConditionRightBracket = "FRightBracket";

        /// <summary>自定义条件必定条件字段标识</summary>
        public const string KEY_ConditionLogic = "FLogic";

        /// <summary>自定义条件单据类型字段标识</summary>
        private const string KEY_ConditionTypeBillType = "ObjectTypeId";

        /// <summary>
        /// Target form id recorded by LoadCondition; read only when the expression translation
        /// context is created.
        /// </summary>
        private string _formId;
        /// <summary>
        /// Filter model of the current target form, or null when no form id is set; shared by the
        /// filter grid F7 hook and GetFilterSQL.
        /// </summary>
        private ListFilterModel _listFilterModel;
        /// <summary>
        /// Maps expression item ids to display text for the expression translator; filled by
        /// GetExpressionTreeData, with function ids stored upper-case, and entries are only added
        /// or overwritten, never removed here.
        /// </summary>
        private Dictionary<string, string> _dctFuncDesc = new Dictionary<string, string>();
        /// <summary>
        /// Static help texts shown when a function node is clicked in the tree; keys compare
        /// case-insensitively, so a node id of "max", "Max" or "MAX" finds the same text.
        /// </summary>
        private static Dictionary<string, string> _dicLabelRemarks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "MAX", ResManager.LoadKDString("最大值函数(max): \r\n max(单据体字段）例如：\tmax(A)>10",
                    "002406000001610",SubSystemType.BOS)},
                { "MIN", ResManager.LoadKDString("最小值函数(min)：\r\nmin(单据体字段）例如：\tmin(B)<10 or min(B)>50",
                    "002406000001611",SubSystemType.BOS)},
                { "SUM", ResManager.LoadKDString("汇总函数(sum)：\r\nsum(单据体字段）例如：\tsum(C)==100",
                    "002406000001612",SubSystemType.BOS)},
                { "AVG", ResManager.LoadKDString("平均值函数(AVG)：\r\nAVG(单据体字段）例如：\tAVG(D)<>80",
                    "002406000001613",SubSystemType.BOS)},
                { "EXIST", ResManager.LoadKDString("存在符合条件的行(EXIST)：\r\nEXIST(符合语法的条件）例如：\tEXIST（E >10)=1",
                    "002406000001614",SubSystemType.BOS)}
            };

        /// <summary>
        /// Raw compare-type JSON taken from the filter metadata; InitialFilterGrid casts it to
        /// JSONArray and filters it.
        /// </summary>
        private object _compareTypes;
        /// <summary>
        /// Raw logic data (and/or choices) from the same metadata, passed to the filter grid
        /// unchanged.
        /// </summary>
        private object _logicData;
        /// <summary>
        /// Loaded once per form instance by InitialFilterMetaData and attached to every filter
        /// model built by CreateListFilterModel.
        /// </summary>
        private FilterMetaData _filterMetaData;
        /// <summary>
        /// Source rows for the expression tree; each row is read as an object array with the id at
        /// index 1, the display text at index 2 and the group type at index 3.
        /// </summary>
        private JSONArray _treeDataSource;
        /// <summary>
        /// Cached translation context; LoadCondition resets it to null so it is rebuilt lazily for
        /// the new target form on the next expression change.
        /// </summary>
        private ExpTransContext _expTransContext;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // Must exist before LoadCondition runs, because GetExpressionTreeData iterates it
            // without a null check.
            _treeDataSource = new JSONArray();
        }

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Metadata has to be loaded first, since InitialFilterGrid reads _compareTypes and
            // _logicData from it.
            InitialFilterMetaData();
            InitialFilterGrid();

        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // FTagetForm holds the selected target form as a data object; its first property is
            // read as the form id.
            DynamicObject targetObj = this.Model.GetValue("FTagetForm") as DynamicObject;
            if (targetObj != null)
            {
                // 获取允许指定标识字段取数的表单
                string formId = ObjectUtils.Object2String(targetObj[0]);
                string strCondition = ObjectUtils.Object2String(this.Model.GetValue("FCondition"));
                // FCondition holds the JSON written by BeforeSave; when deserialization yields
                // null the form loads with empty expressions and no custom rows.
                var ruleExpression = KDObjectConverter.DeserializeObject<RuleExpression>(strCondition);
                if (ruleExpression == null)
                {
                    LoadCondition(formId, "", "", null);
                }
                else
                {
                    // Null parts become empty strings because LoadCondition passes
                    // conditionExpression to Regex.IsMatch, which rejects a null input.
                    LoadCondition(formId, ruleExpression.FilterExpression ?? "",
                        ruleExpression.ConditionExpression ?? "", ruleExpression.CustomizeConditionRows);
                }
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // A new target form discards the stored expressions and custom rows, since fields of
            // the previous form may not exist on the new one.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FTagetForm"))
            {
                DynamicObject targetObj = this.Model.GetValue("FTagetForm") as DynamicObject;
                if (targetObj != null)
                {
                    // 获取允许指定标识字段取数的表单
                    string formId = ObjectUtils.Object2String(targetObj[0]);
                    LoadCondition(formId, "", "", null);
                }
            }
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.BeforeSave(e);
            // The rule is rebuilt from the view's current state for this page and stored as JSON,
            // the same shape AfterBindData deserializes on the next open.
            var expression = ConditionExpressUtils.GetRuleExpression(this.View, this.View.PageId);
            this.Model.SetValue("FCondition", JsonUtil.Serialize(expression, true));
        }

        public override void BeforeFilterGridF7Select(BeforeFilterGridF7SelectEventArgs e)
        {
            // Makes field lookups inside the filter grid use the target form's filter model; this
            // is null while no target form is chosen.
            e.CommonFilterModel = _listFilterModel;
        }

        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);
            string eventName = e.EventName;
            // Raised by the client-side expression editor, with the new formula text carried in
            // EventArgs.
            if (eventName == "ExpressionChanged")
            {
                string formula = e.EventArgs;
                // The raw text is stored before ChangeConditionsSpecial rewrites it, so the backup
                // keeps the user's own spelling.
                this.View.Model.SetValue("FExpresssionBak", formula);
                if (_expTransContext == null)
                {
                    // Built once per target form; it receives _dctFuncDesc so item ids can be
                    // rendered as their display names.
                    _expTransContext = ExpTransHelper.CreateContext(this.Context, _formId, this._dctFuncDesc);
                }
                // Lower-case max, min and sum are upper-cased here to match the upper-case
                // function keys stored in _dctFuncDesc.
                formula = ChangeConditionsSpecial(formula);
                LocaleValue result = ExpTransHelper.TranslateFormula(this.Context, _expTransContext, formula, null);
                this.View.Model.SetValue("FExpressionDesc", result.ToString());               
            }
        }

        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            // Only the filter grid control is handled; every other value update passes through
            // untouched.
            if (StringUtils.EqualsIgnoreCase(e.Key, ControlKey_FilterGrid))
            {
                string filterSetting = e.Value != null ? e.Value.ToString() : "";
                string strSQLWhere;
                try
                {
                    // GetFilterSQL can throw KDBusinessException for an invalid setting; the
                    // message is kept in the session and the stored SQL becomes empty instead of
                    // failing the update.
                    strSQLWhere = this.GetFilterSQL(filterSetting);
                    // 清除错误消息
                    this.View.Session["FILTERSQL_ERRORMSG"] = null;
                }
                catch (KDBusinessException ex)
                {
                    strSQLWhere = "";
                    this.View.Session["FILTERSQL_ERRORMSG"] = ex.Message;
                }
                // Both writes are wrapped in the model's BeginIniti/EndIniti pair, so the setting
                // and its SQL are stored together in the model's initialization mode rather than
                // as ordinary user edits.
                this.Model.BeginIniti();
                this.Model.SetValue("FFilterExpression", filterSetting);
                this.Model.SetValue("FFilterSQL", strSQLWhere);
                this.Model.EndIniti();
            }
        }

        /// <summary>
        /// 节点点击
        /// </summary>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);
            string nodeId = e.NodeId;
            // The root node is hidden by LoadCondition and carries no help text.
            if (nodeId == "root")
            {
                return;
            }
            string labelText;
            // Only ids present in the help dictionary change the label; for any other node the
            // label keeps its previous text but the view is still refreshed.
            if (_dicLabelRemarks.TryGetValue(nodeId, out labelText))
            {
                this.View.GetControl("FLabelRemarks").SetValue(labelText);
            }
            this.View.UpdateView("FLabelRemarks");
        }

        /// <summary>
        /// 加载条件
        /// </summary>
        private void LoadCondition(string formId, string filterExpression, string conditionExpression, List<CustomizeConditionRow> conditionRowList)
        {
            // LoadCondition is the single place that switches the form to a target form id;
            // everything below depends on this id.
            this._formId = formId;
            this._expTransContext = null;
            this.Model.SetValue("FFilterExpression", filterExpression);
            this.Model.SetValue("FExpression", conditionExpression);
            // Returns null when formId is empty, which later makes GetFilterSQL return an empty
            // string.
            this._listFilterModel = FillFilterGridData(formId, filterExpression);
            var treeview = View.GetControl<TreeView>("FSourceTree");
            var allExpressionItem = new List<string>();
            var expandNodeIds = new List<string>();
            // GetExpressionTreeData fills allExpressionItem with every selectable id and
            // expandNodeIds with the non-empty groups.
            treeview.SetRootNode(GetExpressionTreeData(formId, allExpressionItem, expandNodeIds));
            treeview.SetRootVisible(false);
            // Expansion is requested only after the root is set, because the group nodes must
            // already exist on the client.
            expandNodeIds.ForEach(nodeId =>
            {
                treeview.InvokeControlMethod("ExpandNode", nodeId);
            });
            var existConditionItems = new List<string>();
            foreach (var expressionItem in allExpressionItem)
            {
                // The lookarounds forbid a word character or dot before the item and a word
                // character after it. For "FCustId.FName=='a'", item "FCustId.FName" matches,
                // "FCustId" also matches because "." is not a word character, but "FName" does not
                // because a dot precedes it.
                if (Regex.IsMatch(conditionExpression, $@"(?<![\w.]){Regex.Escape(expressionItem)}(?!\w)"))
                {
                    existConditionItems.Add(expressionItem);
                }
            }
            if (existConditionItems.Count != 0)
            {
                // Tells the client which tree items already occur in the loaded expression.
                this.View.AddAction("AddExpressionItem", existConditionItems);
            }

            // Custom rows are rebuilt last; a null list leaves the custom condition grid empty.
            SetCustomizeConditions(conditionRowList);
        }

        private void InitialFilterMetaData()
        {
            // Guarded so the service call happens once per form instance.
            if (_filterMetaData == null)
            {
                _filterMetaData = CommonFilterServiceHelper.GetFilterMetaData(this.Context, "");
                JSONObject filterMetaJson = _filterMetaData.ToJSONObject();
                // If either key is missing, the out variable stays null and is passed on as such.
                filterMetaJson.TryGetValue(CommonFilterConst.JSONKey_CompareTypes, out _compareTypes);
                filterMetaJson.TryGetValue(CommonFilterConst.JSONKey_Logics, out _logicData);
            }
        }

        private void InitialFilterGrid()
        {
            FilterGrid filterGridCtrl = this.View.GetControl<FilterGrid>(ControlKey_FilterGrid);

            // These names are compared with each compare type's Name in the metadata; only
            // matching types are offered, and "IN" and "NOT IN" are literal, not localized.
            var canUseCompareTypes = new[]
            {
                ResManager.LoadKDString("等于", "002406030017416", SubSystemType.BOS),
                ResManager.LoadKDString("不等于", "002406030017419", SubSystemType.BOS),
                ResManager.LoadKDString("大于", "002406030017422", SubSystemType.BOS),
                ResManager.LoadKDString("小于", "002406030017425", SubSystemType.BOS),
                ResManager.LoadKDString("大于等于", "002406030017428", SubSystemType.BOS),
                ResManager.LoadKDString("小于等于", "002406030017431", SubSystemType.BOS),
                ResManager.LoadKDString("包含", "002406000005305",SubSystemType.BOS),
                ResManager.LoadKDString("不包含", "002406000005306", SubSystemType.BOS),
                "IN",
                "NOT IN",
            };

            // 繁体环境，以下条件需要特殊处理
            if (this.Context.UserLocale.LCID == 3076)
            {
                // Each name is added in both spellings: "大于" also yields "大於", and any "於" also
                // yields "于", so either form found in the metadata matches.
                canUseCompareTypes = canUseCompareTypes
                    .Union(canUseCompareTypes.Select(r => r.Replace("于", "於")))
                    .Union(canUseCompareTypes.Select(r => r.Replace("於", "于")))
                    .Distinct().ToArray();
            }

            // The filter keeps the metadata order, not the order of the allowed names.
            var filterCompareTypes = ((JSONArray)_compareTypes)
                .Where(t => canUseCompareTypes.Contains(((JSONObject)t)["Name"].ToString()));
            filterGridCtrl.SetCompareTypes(filterCompareTypes);

            filterGridCtrl.SetLogicData(_logicData);
            filterGridCtrl.SetCustomPropertyValue("AllowAutoList", true);
        }

        /// <param name="formid">单据ID</param>
        /// <param name="filterExpression">过滤条件</param>
        private ListFilterModel FillFilterGridData(string formid, string filterExpression)
        {
            // No target form yields no filter model; LoadCondition stores that null.
            if (StringUtils.IsEmpty(formid))
            {
                return null;
            }

            ListFilterModel resultListFilterModel = CreateListFilterModel(this.Context, formid);

            InitialFilterGrid(resultListFilterModel, filterExpression);

            return resultListFilterModel;
        }

        private ListFilterModel CreateListFilterModel(Context ctx, string formId)
        {
            ListFilterModel resultListFilterModel = new ListFilterModel();

            // The shared _filterMetaData is attached to each new model, so all models use the same
            // compare and logic definitions.
            FormMetadata filterMetaData = MetaDataServiceHelper.GetFormMetaData(ctx, formId);

            resultListFilterModel.FilterObject.FilterMetaData = this._filterMetaData;
            resultListFilterModel.SetContext(ctx, filterMetaData.BusinessInfo, filterMetaData.BusinessInfo.GetForm().GetFormServiceProvider(false));
            resultListFilterModel.InitFieldList(filterMetaData, null);

            return resultListFilterModel;
        }

        private void InitialFilterGrid(ListFilterModel listFilterModel, string filterExpression)
        {
            // 单据头字段
            JSONArray validFields = listFilterModel.FilterObject.GetFilterFieldListByEntityKey("FBILLHEAD");
            // Keys are wrapped in commas, and each entity appended below adds its key plus a
            // trailing comma, so the list stays comma-delimited.
            string validEntitys = ",FBillHead,SystemVariables,Variable,ProcInfo,";

            // 单据体字段
            var entitys = listFilterModel.BusinessInfo.Entrys.Where(o => o is SubHeadEntity).ToList();
            foreach (Entity entity in entitys)
            {
                // Sub-head fields are appended to the header field array, so all of them land in
                // one list.
                validFields.AddRange(listFilterModel.FilterObject.GetFilterFieldListByEntityKey(entity.Key));
                validEntitys += entity.Key + ",";
            }

            JSONArray allSupportFields = new JSONArray();
            bool isStandardVer = this.Context.IsStandardEdition();
            // CheckBox fields are dropped, and org fields too on the standard edition; see
            // SupportField.
            var fields = validFields.Where(t => SupportField(listFilterModel, t, isStandardVer)).ToList();
            allSupportFields.AddRange(fields);

            // The first field of the full list serves as a template for placeholders of saved
            // fields that are not offered any more.
            List<FilterField> exceptFieldNames = GetExceptFieldName(allSupportFields, listFilterModel.FilterObject.AllFilterFieldList.FirstOrDefault(), filterExpression);
            exceptFieldNames.ForEach(m => { listFilterModel.FilterObject.AddField(m); });

            // Placeholders are appended so saved rows that reference removed or hidden fields
            // still show in the grid.
            allSupportFields.AddRange(exceptFieldNames.ConvertAll(m => { return m.GetJSONObject(); }));

            listFilterModel.FilterObject.SetSelectEntity(validEntitys);

            var filterGridCtrl = View.GetControl<FilterGrid>(CommonFilterConst.ControlKey_FilterGrid);
            filterGridCtrl.SetFilterFields(allSupportFields);
            filterGridCtrl.SetSelectEntities(validEntitys);
            // Saved rows are restored into the grid only when an expression exists; a blank one
            // leaves the grid with fields but no rows.
            if (!string.IsNullOrWhiteSpace(filterExpression))
            {
                listFilterModel.FilterObject.Setting = filterExpression;
                filterGridCtrl.SetFilterRows(listFilterModel.FilterObject.GetFilterRows());
            }
        }

        /// <summary>
        /// 获取当前记录不在是否支持的显示字段列表中的过滤字段列表
        /// </summary>
        private List<FilterField> GetExceptFieldName(JSONArray validFields, FilterField filterField, string filterExpression)
        {
            List<FilterField> result = new List<FilterField>();
            // No expression or no template field means there are no placeholders to make.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filterExpression) || filterField == null)
            {
                return result;
            }
            var filterRows = JSONArray.Parse(filterExpression);
            if (ListUtils.IsEmpty(filterRows))
            {
                return result;
            }
            // 获取历史条件字段
            List<string> rowFieldNames = filterRows.Select(m => ObjectUtils.Object2String((m as Dictionary<string, object>)["FieldName"])).ToList();
            // 当前显示的字段
            List<string> validFieldNames = validFields.Select(m => ObjectUtils.Object2String(((JSONObject)m)["FieldName"])).ToList();
            // 获取不在当前显示字段的交集
            var exceptFieldNames = rowFieldNames.Except(validFieldNames, StringComparer.OrdinalIgnoreCase).ToList();
            string msgnotExist = ResManager.LoadKDString("(字段不存在)", "002406030033560", SubSystemType.BOS);
            foreach (var fieldName in exceptFieldNames)
            {
                // The placeholder borrows the template's editor and compare settings, sits on the
                // header entity and gets the "not exist" suffix in its caption.
                FilterField otherFilterField = new FilterField()
                {
                    Key = fieldName,
                    FieldName = fieldName,
                    Caption = new LocaleValue(fieldName + msgnotExist),
                    EntityKey = "FBILLHEAD",
                    Editor = filterField.Editor,
                    CompareGroupID = filterField.CompareGroupID,
                    DefaultCompareID = filterField.DefaultCompareID,
                    FieldType = filterField.FieldType,
                    ElementTypeID = filterField.ElementTypeID
                };
                result.Add(otherFilterField);
            }
            return result;
        }

        /// <summary>
        /// 是否能显示此过滤字段，不支持复选框，标准版不支持组织字段
        /// </summary>
        private static bool SupportField(ListFilterModel listFilterModel, object t, bool isStandardVer)
        {
            // Each candidate is a JSON dictionary whose FieldName is looked up in the bill's
            // business info.
            var fieldName = ((Dictionary<string, object>)t)["FieldName"].ToString();
            if (listFilterModel.BillBusinessInfo.GetField(fieldName) is CheckBoxField)
            {
                //暂不支持复选框
                return false;
            }
            if (isStandardVer && listFilterModel.BillBusinessInfo.GetField(fieldName) is OrgField)
            {
                return false;
            }
            return true;
        }

        private TreeNode GetExpressionTreeData(string formId, List<string> allExpressionItem, List<string> expandNodeIds)
        {
            TreeNode rootNode = new TreeNode();
            var systemNode = new TreeNode { id = "System", text = ResManager.LoadKDString("系统变量", "002406030017401", SubSystemType.BOS) };
            var processNode = new TreeNode { id = "Process", text = ResManager.LoadKDString("流程变量", "002406030017347", SubSystemType.BOS) };
            var billNode = new TreeNode { id = "Bill", text = ResManager.LoadKDString("单据字段", "002406030017404", SubSystemType.BOS) };
            var activityNode = new TreeNode { id = "Activity", text = ResManager.LoadKDString("节点变量", "002406030017545", SubSystemType.BOS) };
            var functionNode = new TreeNode { id = "Function", text = ResManager.LoadKDString("函数", "00222901030035368", SubSystemType.BOS) };
            // Rows are grouped by their type value; the ids and texts come straight from the row.
            foreach (object[] row in _treeDataSource)
            {
                string id = ObjectUtils.Object2String(row[1]);
                string text = ObjectUtils.Object2String(row[2]);
                string opType = ObjectUtils.Object2String(row[3]);
                var treeNode = new TreeNode { id = id, text = text };
                // Every row id is recorded as selectable, even when its type matches no group
                // below.
                allExpressionItem.Add(id);
                switch (opType)
                {
                    case "System":
                        systemNode.children.Add(treeNode);
                        _dctFuncDesc[id] = text;
                        break;
                    case "Process":
                        processNode.children.Add(treeNode);
                        _dctFuncDesc[id] = text;
                        break;
                    case "Activity":
                        activityNode.children.Add(treeNode);
                        _dctFuncDesc[id] = text;
                        break;
                    case "Function":
                        functionNode.children.Add(treeNode);
                        // Function ids are stored upper-case so the MAX, MIN and SUM produced by
                        // ChangeConditionsSpecial find their descriptions.
                        _dctFuncDesc[id.ToUpper()] = text;
                        break;
                }
            }
            // Bill fields are loaded from the form's metadata rather than from _treeDataSource.
            GetBillFieldList(formId, allExpressionItem, billNode);

            // Groups are attached in a fixed order: system, process, bill, activity, function;
            // empty groups are neither shown nor expanded.
            if (systemNode.children.Count > 0)
            {
                expandNodeIds.Add(systemNode.id);
                rootNode.children.Add(systemNode);
            }
            if (processNode.children.Count > 0)
            {
                expandNodeIds.Add(processNode.id);
                rootNode.children.Add(processNode);
            }
            if (billNode.children.Count > 0)
            {
                expandNodeIds.Add(billNode.id);
                rootNode.children.Add(billNode);
            }
            if (activityNode.children.Count > 0)
            {
                expandNodeIds.Add(activityNode.id);
                rootNode.children.Add(activityNode);
            }
            if (functionNode.children.Count > 0)
            {
                expandNodeIds.Add(functionNode.id);
                rootNode.children.Add(functionNode);
            }

            return rootNode;
        }

        private void GetBillFieldList(string formId, List<string> allExpressionItem, TreeNode billFieldNode)
        {
            // The metadata is loaded and cast to FormMetadata; its entities provide the bill
            // fields.
            FormMetadata meta = MetaDataServiceHelper.Load(this.View.Context, formId, true) as FormMetadata;

            List<Entity> billEntityList = meta.BusinessInfo.Entrys;
            bool isStandardVer = this.Context.IsStandardEdition();

            for (int i = 0; i < billEntityList.Count; i++)
            {
                Entity billEntity = billEntityList[i];
                // Only entities of type Entity contribute fields; other entity types are skipped.
                if (billEntity.EntityType != EntityType.Entity)
                {
                    continue;
                }
                List<Field> billFieldList = billEntity.Fields;

                Kingdee.BOS.Core.Metadata.TreeNode fieldNode;
                foreach (Field field in billFieldList)
                {
                    if (isStandardVer && field is OrgField)
                    {
                        continue;
                    }
                    //代理字段，不显示
                    if (field is ProxyField)
                    {
                        continue;
                    }
                    // 图片字段存入数据库，只返回名称，没有值
                    if (field is ImageField)
                    {
                        continue;
                    }
                    // Fields without a database field name are skipped.
                    if (String.IsNullOrEmpty(field.FieldName))
                    {
                        continue;
                    }
                    // The label uses the current user's locale.
                    fieldNode = new TreeNode() { id = field.Key, text = field.Name[this.View.Context.UserLocale.LCID] };
                    if (field is BaseDataField)
                    {
                        BaseDataField baseDataField = field as BaseDataField;
                        // A base data field with no linked form is skipped entirely, with no node
                        // added for it.
                        FormMetadata baseDataFieldMeta = GetBaseDataFieldLinkInfo(baseDataField);
                        if (baseDataFieldMeta == null)
                        {
                            continue;
                        }
                        var subBillFieldList = baseDataFieldMeta.BusinessInfo.GetFieldList();
                        var refPropertyKeys = baseDataField.RefPropertyKeys;

                        var srcDisplayFieldName = baseDataField.SrcDisplayFieldName;
                        // Name and code children get ids in the form "FieldKey.SubKey", the same
                        // dotted form LoadCondition searches for in the expression.
                        if (srcDisplayFieldName != null)
                        {
                            //基础资料名称
                            var refNameNode = new TreeNode
                            {
                                id = baseDataField.Key + "." + srcDisplayFieldName,
                                text = ResManager.LoadKDString("名称", "002406030017410", SubSystemType.BOS)
                            };
                            fieldNode.children.Add(refNameNode);
                            allExpressionItem.Add(baseDataField.Key + "." + srcDisplayFieldName);
                        }

                        var srcFindFieldName = baseDataField.SrcFindFieldName;
                        if (srcFindFieldName != null)
                        {
                            //基础资料编码
                            var refNumberNode = new TreeNode()
                            {
                                id = baseDataField.Key + "." + srcFindFieldName,
                                text = ResManager.LoadKDString("编码", "002406030017413", SubSystemType.BOS),
                            };
                            fieldNode.children.Add(refNumberNode);
                            allExpressionItem.Add(baseDataField.Key + "." + srcFindFieldName);
                        }

                        // Further referenced properties are added as children when the linked form
                        // defines them.
                        foreach (var refPropertyKey in refPropertyKeys)
                        {
                            var subBillField = subBillFieldList.FirstOrDefault(n => n.Key == refPropertyKey.Key);
                            if (subBillField == null)
                            {
                                continue;
                            }
                            if (isStandardVer && subBillField is OrgField)
                            {
                                continue;
                            }
                            // The display and find fields were already added as name and code, so
                            // they are not repeated here.
                            if (subBillField.Key == srcDisplayFieldName || subBillField.Key == srcFindFieldName)
                            {
                                continue;
                            }
                            TreeNode subBillTreeNode = new TreeNode()
                            {
                                id = baseDataField.Key + "." + subBillField.Key,
                                text = subBillField.Name[this.View.Context.UserLocale.LCID]
                            };
                            fieldNode.children.Add(subBillTreeNode);
                            allExpressionItem.Add(baseDataField.Key + "." + subBillField.Key);
                        }
                    }
                    // Base data fields end up with their sub-property children; other fields are
                    // added as leaves.
                    billFieldNode.children.Add(fieldNode);
                }
            }
        }

        private FormMetadata GetBaseDataFieldLinkInfo(BaseDataField baseDataField)
        {
            if (baseDataField.LookUpObject == null)
            {
                return null;
            }
            // An empty lookup form id is treated like a missing lookup object.
            if (baseDataField.LookUpObject.FormId == "")
            {
                return null;
            }
            FormMetadata linkMeta = (FormMetadata)MetaDataServiceHelper.Load(this.Context, baseDataField.LookUpObject.FormId, true);
            return linkMeta;
        }

        /// <summary>
        /// 获取过滤条件SQL
        /// </summary>
        private string GetFilterSQL(string strFilterSetting)
        {
            // An empty setting or a missing model or field list gives no SQL.
            if (StringUtils.IsEmpty(strFilterSetting) || this._listFilterModel == null ||
                this._listFilterModel.FilterObject.AllFilterFieldList == null)
            {
                return string.Empty;
            }

            this._listFilterModel.FilterObject.Setting = strFilterSetting;

            var oldFilterRows = this._listFilterModel.FilterObject.FilterRows;
            // Rows using the "in" operator with a blank value are left out while the SQL is built;
            // for example, a row FStatus in '' is dropped and the rest still apply.
            this._listFilterModel.FilterObject.FilterRows = oldFilterRows.Where(row => !(StringUtils.EqualsIgnoreCase(row.CompareType.Operate, "in") && string.IsNullOrWhiteSpace(row.Value))).ToList();
            // The number of rows that remain is recorded as a custom parameter on the view.
            this.View.OpenParameter.SetCustomParameter("FilterCount", _listFilterModel.FilterObject.FilterRows.Count);

            // 条件转换成sql语句
            string result = this._listFilterModel.FilterObject.GetFilterSQLString(this.Context, TimeServiceHelper.GetSystemDateTime(this.Context));
            // The full row list is restored, so the model still holds the blank rows for display.
            this._listFilterModel.FilterObject.FilterRows = oldFilterRows;
            return result;
        }

        private string ChangeConditionsSpecial(string expression)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(expression))
            {
                // The \b boundaries keep other words intact: "max(A)>10" becomes "MAX(A)>10",
                // while "summary" and "maxQty" stay unchanged.
                if (expression.IndexOf("max") != -1)
                {
                    expression = Regex.Replace(expression, @"\bmax\b", "MAX");
                }
                if (expression.IndexOf("min") != -1)
                {
                    expression = Regex.Replace(expression, @"\bmin\b", "MIN");
                }
                if (expression.IndexOf("sum") != -1)
                {
                    expression = Regex.Replace(expression, @"\bsum\b", "SUM");
                }
            }
            return expression;
        }

        private void ShowCustomizeCondition()
        {
            object showCustomizeCondition = this.View.OpenParameter.GetCustomParameter("ShowCustomizeCondition");

            // The custom condition tab stays visible only when the opener passed
            // ShowCustomizeCondition.
            if (ObjectUtils.IsNullOrEmpty(showCustomizeCondition))
            {
                this.View.GetControl("FTab_Customize").Visible = false;
            }
        }

        #region 自定义条件服务端操作

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // The condition name F7 opens a custom list instead of the default lookup, and the
            // base handler is bypassed.
            if (StringUtils.EqualsIgnoreCase(KEY_ConditionName, e.FieldKey))
            {
                ShowConditionKeyF7(e);
                return;
            }

            base.BeforeF7Select(e);
        }

        /// <summary>
        /// 显示自定义条件标识
        /// </summary>
        private void ShowConditionKeyF7(BeforeF7SelectEventArgs e)
        {
            // 获取选中的自定义条件类型对应的FormID
            string strFormID = string.Empty;
            // The condition type in the same row decides which form lists the available
            // conditions.
            DynamicObject conditionObj = this.Model.GetValue(KEY_ConditionType, e.Row) as DynamicObject;
            if (conditionObj != null)
            {
                // The type's ObjectTypeId property holds the bill whose Id is the form id of the
                // condition list.
                if (DynamicObjectUtils.Contains(conditionObj, KEY_ConditionTypeBillType))
                {
                    DynamicObject bill = conditionObj[KEY_ConditionTypeBillType] as DynamicObject;
                    if (bill != null && DynamicObjectUtils.Contains(bill, "Id"))
                    {
                        strFormID = Convert.ToString(bill["Id"]);
                    }
                }
            }
            else
            {
                // Without a condition type there is no list to open, so the user is asked to
                // choose a type first.
                this.View.ShowErrMessage(ResManager.LoadKDString("自定义条件类型为空，请先选择条件类型", "002406000005685",
                    SubSystemType.BOS));
                return;
            }

            if (!string.IsNullOrWhiteSpace(strFormID))
            {
                // Single-selection lookup, with the chosen row returned to SetConditionKeyReturn.
                ListShowParameter listShowParameter = new ListShowParameter
                {
                    IsLookUp = true,
                    MultiSelect = false,
                    FormId = strFormID
                };
                // 只显示已审核的自定义条件
                listShowParameter.ListFilterParameter.Filter = "FDOCUMENTSTATUS = 'C' AND FFORBIDSTATUS = 'A'";

                // The callback runs after the user closes the list and receives the selected rows.
                this.View.ShowForm(listShowParameter, SetConditionKeyReturn);
            }
            else
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("自定义条件类型对应的条件FormID为空", "002406000005424",
                    SubSystemType.BOS));
            }
        }

        /// <summary>
        /// 设置选中的自定义条件的ID与名称
        /// </summary>
        private void SetConditionKeyReturn(FormResult result)
        {
            var selectedRows = result.ReturnData as ListSelectedRowCollection;
            // A cancelled lookup or an empty selection leaves the row unchanged.
            if (selectedRows != null && selectedRows.Count > 0)
            {
                string id = Convert.ToString(selectedRows[0].PrimaryKeyValue);
                string name = Convert.ToString(selectedRows[0].Name);
                // Both id and name must be present, so a partial selection writes nothing.
                if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrEmpty(name))
                {
                    // The value is written to the grid's current row, which is the row whose F7
                    // was opened.
                    int row = this.Model.GetEntryCurrentRowIndex(KEY_EntityCustCondition);
                    this.Model.SetValue(KEY_ConditionKey, id, row);
                    this.Model.SetValue(KEY_ConditionName, name, row);
                }
            }
        }

        /// <summary>
        /// 循环设置自定义条件行
        /// </summary>
        private void SetCustomizeConditions(List<CustomizeConditionRow> conditionRowList)
        {
            // Existing rows are cleared first, so reloading never duplicates rows and a null list
            // leaves the grid empty.
            this.Model.DeleteEntryData(KEY_EntityCustCondition);

            if (conditionRowList != null)
            {
                int entryRowCount;
                foreach (var conditionRow in conditionRowList)
                {
                    // The count taken before the new row is created is that row's index; with 2
                    // existing rows, the new row is index 2.
                    entryRowCount = this.Model.GetEntryRowCount(KEY_EntityCustCondition);
                    this.Model.CreateNewEntryRow(KEY_EntityCustCondition);
                    this.Model.SetValue(KEY_ConditionType, conditionRow.ConditionType, entryRowCount);
                    this.Model.SetValue(KEY_ConditionLeftBracket, conditionRow.LeftBracket, entryRowCount);
                    this.Model.SetValue(KEY_ConditionKey, conditionRow.ConditionKey, entryRowCount);
                    this.Model.SetValue(KEY_ConditionName, conditionRow.ConditionName, entryRowCount);
                    this.Model.SetValue(KEY_ConditionRightBracket, conditionRow.RightBracket, entryRowCount);
                    // Logic is stored as the integer value of the enum.
                    this.Model.SetValue(KEY_ConditionLogic, (int)conditionRow.Logic, entryRowCount);
                }

                // The refresh runs once after all rows are written, not once per row.
                this.View.UpdateView(KEY_EntityCustCondition);
            }
        }

        #endregion
    }
}
