/*
 * Runs the flow designer's condition dialog, which offers two editors. One is a free-text
 * expression built from a tree of variables, bill fields and functions; the other is a filter grid
 * over the bound form's fields. OnInitialize reads the form id, the tree rows and the saved
 * expressions from the open parameters. AfterCreateNewData then builds the tree, which also fills
 * the item, expand and description lists, and tells the client which items the saved expression
 * already uses. AfterBindData loads the filter metadata and builds the grid. Each expression edit
 * is translated into a readable description, and each grid edit into filter SQL stored in the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.IBPM.Model.Definition;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Model.ListFilter;
using Kingdee.BOS.Model.CommonFilter;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    /// <summary>
    /// 流程设计器，条件设置插件
    /// </summary>
    [HotUpdate]
    [Description("流程设计-条件表达式插件")]
    public class ConditionDesignerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Form id from the open parameter, or empty when absent; it drives both the bill-field
        /// tree and the filter grid model.
        /// </summary>
        private string _formId;
        /// <summary>
        /// Saved filter grid setting as a JSON array of rows; used to restore grid rows and to find
        /// saved field names that the form no longer offers.
        /// </summary>
        private string _filterExpression;
        /// <summary>
        /// Saved condition expression text; scanned in AfterCreateNewData to mark the tree items it
        /// already uses.
        /// </summary>
        private string _conditionExpression;
        private TreeView _treeview;
        /// <summary>
        /// Rows of [?, id, name, parent group]; index 0 is not read here.
        /// </summary>
        private JSONArray _treeDataSource;
        /// <summary>
        /// Created lazily on the first ExpressionChanged event and reused, so it holds the
        /// _dctFuncDesc contents as they were at that moment.
        /// </summary>
        private ExpTransContext _expTransContext;
        /// <summary>
        /// Compare types and logic data are taken from the filter metadata JSON once, in
        /// InitialFilterMetaData, and handed to the grid later.
        /// </summary>
        private object _compareTypes;
        private object _logicData;
        /// <summary>
        /// Built once per dialog by FillFilterGridData; BeforeFilterGridF7Select and GetFilterSQL
        /// read it afterwards and treat null as "no grid yet".
        /// </summary>
        private ListFilterModel _listFilterModel;
        private FilterMetaData _filterMetaData;
        /// <summary>
        /// Ids of the top-level tree groups that got at least one child; each is expanded after the
        /// tree is set.
        /// </summary>
        List<string> _expandNodeIds = new List<string>();
        /// <summary>
        /// Every selectable expression id: tree rows, including those whose parent matches no
        /// group, plus base-data sub-items such as "FMaterialId.FNumber".
        /// </summary>
        List<string> _allExpressionItem = new List<string>();
        /// <summary>
        /// Maps expression ids to display names for formula translation; function ids are stored
        /// upper-cased so they line up with ChangeConditionsSpecial's upper-cased MAX, MIN and SUM.
        /// </summary>
        Dictionary<string, string> _dctFuncDesc = new Dictionary<string, string>();
        /// <summary>
        /// Help text shown when a function node is clicked; keys are compared case-insensitively,
        /// so a node id "max" finds the "MAX" entry.
        /// </summary>
        private static Dictionary<string, string> _dicLabelRemarks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "MAX",ResManager.LoadKDString("最大值函数(max): \r\n max(单据体字段）例如：\tmax(A)>10","002406000001610",SubSystemType.BOS)},
            { "MIN", ResManager.LoadKDString("最小值函数(min)：\r\nmin(单据体字段）例如：\tmin(B)<10 or min(B)>50", "002406000001611",SubSystemType.BOS)},
            { "SUM", ResManager.LoadKDString("汇总函数(sum)：\r\nsum(单据体字段）例如：\tsum(C)==100", "002406000001612",SubSystemType.BOS)},
            { "AVG", ResManager.LoadKDString("平均值函数(AVG)：\r\nAVG(单据体字段）例如：\tAVG(D)<>80", "002406000001613",SubSystemType.BOS)},
            { "EXIST", ResManager.LoadKDString("存在符合条件的行(EXIST)：\r\nEXIST(符合语法的条件）例如：\tEXIST（E >10)=1", "002406000001614",SubSystemType.BOS)}
        };
        /// <summary>
        /// 初始化界面.
        /// </summary>
        /// <param name="e">参数.</param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // A missing parameter becomes an empty string; FillFilterGridData then skips the grid
            // entirely.
            _formId = ObjectUtils.Object2String(e.Paramter.GetCustomParameter("FormId")) ?? string.Empty;
            _treeview = this.View.GetControl<TreeView>("FSourceTree");
            // Parsed eagerly; GetExpressionTreeData iterates it, so the tree build depends on this
            // parameter carrying a valid JSON array.
            this._treeDataSource = JSONArray.Parse(ObjectUtils.Object2String(e.Paramter.GetCustomParameter("TreeDataSource")));
            _filterExpression = ObjectUtils.Object2String(e.Paramter.GetCustomParameter("FilterExpression")) ?? string.Empty;
            _conditionExpression = ObjectUtils.Object2String(e.Paramter.GetCustomParameter("ConditionExpression")) ?? string.Empty;
        }
        /// <summary>
        /// 根据json返回控件的树列表
        /// </summary>
        private TreeNode GetExpressionTreeData()
        {
            // The five group nodes share ids with the parent values in the tree rows, so the
            // switch below places each row by exact, case-sensitive match.
            TreeNode sysNode = new TreeNode() { id = "System", text = ResManager.LoadKDString("系统变量", "002406030017401") };
            TreeNode processNode = new TreeNode() { id = "Process", text = ResManager.LoadKDString("流程变量", "002406030017347") };
            TreeNode billFieldNode = new TreeNode() { id = "Bill", text = ResManager.LoadKDString("单据字段", "002406030017404") };
            TreeNode actNode = new TreeNode() { id = "Activity", text = ResManager.LoadKDString("节点变量", "002406030017545") };
            TreeNode funNode = new TreeNode() { id = "Function", text = ResManager.LoadKDString("函数", "00222901030035368") };
            foreach (object[] dataRow in this._treeDataSource)
            {
                string id = ObjectUtils.Object2String(dataRow[1]);
                string name = ObjectUtils.Object2String(dataRow[2]);
                string parent = ObjectUtils.Object2String(dataRow[3]);
                TreeNode node = new TreeNode { id = id, text = name, };

                // Recorded before the switch, so a row whose parent is none of the four groups is
                // still matched against the saved expression but never shown in the tree.
                _allExpressionItem.Add(id);

                switch (parent)
                {
                    case "System":
                        {
                            sysNode.children.Add(node);
                            _dctFuncDesc[id] = name;
                            break;
                        }
                    case "Process":
                        {
                            processNode.children.Add(node);
                            _dctFuncDesc[id] = name;
                            break;
                        }
                    case "Activity":
                        {
                            actNode.children.Add(node);
                            _dctFuncDesc[id] = name;
                            break;
                        }
                    case "Function":
                        {
                            funNode.children.Add(node);
                            // Upper-casing here means a function row "max" is stored as "MAX", the
                            // same form the translator sees after ChangeConditionsSpecial.
                            _dctFuncDesc[id.ToUpper()] = name;
                            break;
                        }
                }
            }

            // Bill fields come from form metadata rather than the tree rows, so this group is
            // filled independently of _treeDataSource.
            GetBillFieldList(billFieldNode);
            // An empty root with the non-empty groups as children; AfterCreateNewData hides it
            // with SetRootVisible(false).
            TreeNode treeNode = new TreeNode();

            // Empty groups are neither shown nor expanded; order here fixes the display order
            // System, Process, Bill, Activity, Function.
            if (sysNode.children.Count > 0)
            {
                _expandNodeIds.Add(sysNode.id);
                treeNode.children.Add(sysNode);
            }
            if (processNode.children.Count > 0)
            {
                _expandNodeIds.Add(processNode.id);
                treeNode.children.Add(processNode);
            }
            if (billFieldNode.children.Count > 0)
            {
                _expandNodeIds.Add(billFieldNode.id);
                treeNode.children.Add(billFieldNode);
            }
            if (actNode.children.Count > 0)
            {
                _expandNodeIds.Add(actNode.id);
                treeNode.children.Add(actNode);
            }
            if (funNode.children.Count > 0)
            {
                _expandNodeIds.Add(funNode.id);
                treeNode.children.Add(funNode);
            }
            return treeNode;
        }

        /// <summary>生成单据体字段过滤选择列表json</summary>
        /// <param name="billFieldNode"></param>
        private void GetBillFieldList(TreeNode billFieldNode)
        {
            // Loads the form's metadata; each field of an entry-type entity becomes a child node
            // keyed by its field key.
            FormMetadata formMetadata = MetaDataServiceHelper.Load(this.View.Context, _formId, true) as FormMetadata;
            var entrys = formMetadata.BusinessInfo.Entrys;
            bool isStandardVer = this.Context.IsStandardEdition();
            for (int i = 0; i < entrys.Count; i++)
            {
                Entity entry = entrys[i];
                // Only entities of type Entity are listed; header and other entity types are left
                // to the filter grid.
                if (entry.EntityType != EntityType.Entity) continue;

                List<Field> fields = entry.Fields;
                foreach (Field field in fields)
                {
                    if (isStandardVer && field is OrgField)
                        continue;
                    // Proxy and image fields and fields without a database field name get no node.
                    if (field is ProxyField || field is ImageField || string.IsNullOrEmpty(field.FieldName)) continue;

                    // The caption uses the current user's locale; the node id is the field key,
                    // the token the expression uses.
                    TreeNode fieldNode = new TreeNode() { id = field.Key, text = field.Name[this.View.Context.UserLocale.LCID] };
                    if (field is BaseDataField)
                    {
                        //处理基础资料字段的名称和编码，同销售订单的"物料编码.名称,物料编码.编码".
                        BaseDataField baseField = field as BaseDataField;
                        FormMetadata bdForm = this.GetBaseDataFieldLinkInfo(baseField);
                        // When the referenced form cannot be resolved the whole field is dropped,
                        // not just its sub-items.
                        if (bdForm == null)
                            continue;

                        List<Field> bdFieldList = bdForm.BusinessInfo.GetFieldList();

                        //基础资料用于显示的字段列表.
                        List<RefPropertyElement> displays = baseField.RefPropertyKeys;

                        // Sub-items are keyed "field.subfield". For example, a material field
                        // "FMaterialId" whose display field is "FName" yields "FMaterialId.FName",
                        // captioned with the localized "名称" label.
                        var displayName = baseField.SrcDisplayFieldName;
                        if (displayName != null)
                        {
                            TreeNode nameNode = new TreeNode() { id = $"{baseField.Key}.{displayName}", text = ResManager.LoadKDString("名称", "002406030017410") };
                            fieldNode.children.Add(nameNode);
                            //基础资料的名称显示属性.
                            _allExpressionItem.Add($"{baseField.Key}.{displayName}");
                        }

                        var findName = baseField.SrcFindFieldName;
                        if (findName != null)
                        {
                            TreeNode codeNode = new TreeNode() { id = $"{baseField.Key}.{findName}", text = ResManager.LoadKDString("编码", "002406030017413") };
                            fieldNode.children.Add(codeNode);
                            _allExpressionItem.Add($"{baseField.Key}.{findName}");
                        }

                        foreach (var refPropertyKey in displays)
                        {
                            Field display = bdFieldList.FirstOrDefault(n => n.Key == refPropertyKey.Key);
                            if (display != null)
                            {
                                if (isStandardVer && display is OrgField)
                                    continue;
                                // Skips reference properties already added as the name or code
                                // node, so the same "field.key" id is not listed twice.
                                if (display.Key != displayName && display.Key != findName)
                                {
                                    TreeNode displayNode = new TreeNode() { id = $"{baseField.Key}.{display.Key}", text = display.Name[this.View.Context.UserLocale.LCID] };
                                    fieldNode.children.Add(displayNode);
                                    _allExpressionItem.Add($"{baseField.Key}.{display.Key}");
                                }
                            }
                        }
                    }
                    // Reached for plain fields and for base-data fields whose form resolved, with
                    // whatever sub-items were found.
                    billFieldNode.children.Add(fieldNode);
                }
            }
        }

        /// <summary>
        /// 根据基础资料字段获得其引用表单的元数据
        /// </summary>
        private FormMetadata GetBaseDataFieldLinkInfo(BaseDataField baseDataField)
        {
            {
                // Returns null when there is no lookup object or its form id is an empty string;
                // GetBillFieldList treats null as "skip this field".
                LookUpObject lookObj = baseDataField.LookUpObject;
                if (lookObj == null) return null;
                string baseFormId = lookObj.FormId;
                if (baseFormId == "") return null;
                return (FormMetadata)MetaDataServiceHelper.Load(base.Context, baseFormId, true);
            }
        }

        /// <summary>
        /// 转换被替换的 system 关键字
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private string ChangeConditionsSpecial(string expression)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(expression))
            {
                // IndexOf is only a cheap precheck; the word-boundary regex leaves identifiers
                // such as "maximum" or "summary" untouched. For example, "max(A)>10 and summary>1"
                // becomes "MAX(A)>10 and summary>1".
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

        /// <summary>
        /// Handles client events; only "ExpressionChanged" is acted on, with the new expression
        /// text as the event argument.
        /// </summary>
        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);
            switch (e.EventName)
            {
                case "ExpressionChanged":
                    {
                        var express = e.EventArgs;
                        // The raw text is kept in the model before any rewriting, so the stored
                        // value keeps the user's lower-case function names.
                        View.Model.SetValue("FExpresssionBak", express);

                        if (_expTransContext == null)
                        {
                            // Needs _dctFuncDesc already filled by GetExpressionTreeData in
                            // AfterCreateNewData; later additions to the dictionary are not fed to
                            // a new context.
                            _expTransContext = ExpTransHelper.CreateContext(Context, _formId, this._dctFuncDesc);
                        }

                        express = ChangeConditionsSpecial(express);
                        var desc = ExpTransHelper.TranslateFormula(Context, _expTransContext, express, null);
                        // The translated, readable form is shown in the description field; the
                        // expression itself is not changed in the model here.
                        View.Model.SetValue("FExpressionDesc", desc.ToString());
                    }
                    break;
            }
        }
        #region 表单过滤设置

        /// <summary>
        /// 初始化筛选表格元数据
        /// </summary>
        private void InitialFilterMetaData()
        {
            // Guarded so metadata is fetched once; InitialFilterGrid and CreateListFilterModel
            // read _compareTypes, _logicData and _filterMetaData and depend on this running first.
            if (_filterMetaData == null)
            {
                _filterMetaData = CommonFilterServiceHelper.GetFilterMetaData(Context, "");
                JSONObject filterMeta = _filterMetaData.ToJSONObject();
                filterMeta.TryGetValue(CommonFilterConst.JSONKey_CompareTypes, out _compareTypes);
                filterMeta.TryGetValue(CommonFilterConst.JSONKey_Logics, out _logicData);
            }
        }

        /// <summary>
        /// 初始化过滤条件控件表格
        /// </summary>
        private void InitialFilterGrid()
        {
            // Limits the grid's compare types to the whitelist below, matched on each type's
            // localized Name, so the names must use the same resource strings as the metadata.
            var filterGrid = View.GetControl<FilterGrid>(CommonFilterConst.ControlKey_FilterGrid);

            //可以使用的比较类型
            string[] canUseCompareTypes = {
                 ResManager.LoadKDString("等于", "002406030017416",SubSystemType.BOS),
                 ResManager.LoadKDString("不等于", "002406030017419",SubSystemType.BOS),
                 ResManager.LoadKDString("大于", "002406030017422",SubSystemType.BOS),
                 ResManager.LoadKDString("小于", "002406030017425",SubSystemType.BOS),
                 ResManager.LoadKDString("大于等于", "002406030017428",SubSystemType.BOS),
                 ResManager.LoadKDString("小于等于", "002406030017431",SubSystemType.BOS),
                 ResManager.LoadKDString("包含", "002406000005305",SubSystemType.BOS),
                 ResManager.LoadKDString("不包含", "002406000005306",SubSystemType.BOS),
                "IN",//在...内
                "NOT IN"//不在...内
            };
            //繁体中文特定处理
            if (Context.UserLocale.LCID == 3076)
            {
                // Adds both the "于" and "於" spellings of every name, so either spelling in the
                // metadata still matches. For example, "大于" also yields "大於"; Distinct removes
                // repeats such as "IN".
                canUseCompareTypes = canUseCompareTypes.Union(canUseCompareTypes.Select((string r) => r.Replace("于", "於"))).Union(canUseCompareTypes.Select((string r) => r.Replace("於", "于"))).Distinct().ToArray();
            }

            //做个筛选
            var availableCompareTypes = (JSONArray)_compareTypes;
            // Each compare-type entry is cast to a dictionary and its "Name" compared exactly;
            // entries outside the whitelist are dropped.
            var filterCompareTypes = availableCompareTypes.Where((t) => canUseCompareTypes.Contains(((Dictionary<string, object>)t)["Name"].ToString()));

            filterGrid.SetCompareTypes(filterCompareTypes);
            filterGrid.SetLogicData(_logicData);
            filterGrid.SetCustomPropertyValue("AllowAutoList", true);
        }

        /// <summary>
        /// 填充筛选表格行数据
        /// </summary>
        /// <param name="formid"></param>
        private void FillFilterGridData(string formid)
        {
            // No form id means no field list, so the grid keeps only the compare types and logic
            // set earlier.
            if (StringUtils.IsEmpty(formid))
            {
                return;
            }
            if (_listFilterModel == null)
            {
                // Cached after the first call, so later calls reuse the same model and field list.
                _listFilterModel = CreateListFilterModel(Context, formid);
            }
            InitialFilterGrid(_listFilterModel);
        }

        /// <summary>
        /// 创建目标表单列表筛选模型
        /// </summary>
        /// <param name="ctx">上下文</param>
        private ListFilterModel CreateListFilterModel(Context ctx, string formId)
        {
            //依据ListPara创建显示数据准备阶段使用到的数据模型
            // 显示缓存数据准备器的数据模型,根据ctx和formid创建
            ListFilterModel lstFilterModel = new ListFilterModel();

            // The model's filter object uses the shared _filterMetaData, which
            // InitialFilterMetaData must have loaded.
            FormMetadata meta = MetaDataServiceHelper.GetFormMetaData(ctx, formId);

            //过滤模型
            lstFilterModel.FilterObject.FilterMetaData = _filterMetaData;

            //设置当前模型的元数据和上下文
            lstFilterModel.SetContext(ctx, meta.BusinessInfo, meta.BusinessInfo.GetForm().GetFormServiceProvider());

            // Loads the form's fields into the model; InitialFilterGrid(ListFilterModel) reads
            // them back per entity key.
            lstFilterModel.InitFieldList(meta);
            return lstFilterModel;
        }

        private void AddFlowVariable(JSONArray filterFields)
        {
            // Builds a text filter field for each tree row and keeps only rows whose parent is
            // "SystemVariables", "Variable" or "ProcInfo", giving each a group caption built with
            // locale 2052.
            foreach (IList<object> node in _treeDataSource)
            {
                string id = node[1].ToString();
                string text = node[2].ToString();
                string pid = node[3].ToString();

                FilterField contentFilterField = new FilterField();
                contentFilterField.FieldName = id;
                contentFilterField.Caption = new LocaleValue(text, 2052);
                contentFilterField.FieldType = SqlStorageType.SqlNvarchar;
                contentFilterField.EntityKey = pid;
                contentFilterField.CompareGroupID = "0";

                contentFilterField.Editor = new JSONObject();
                contentFilterField.Editor.Put("xtype", "textfield");
                contentFilterField.Editor.Put("showEditButton", false);
                contentFilterField.Editor.Put("editable", true);
                contentFilterField.Editor.Put("maxLength", 100);
                contentFilterField.Editor.Put("minLength", 0);

                switch (pid)
                {
                    case "SystemVariables":
                        {
                            contentFilterField.EntityCaption = new LocaleValue(ResManager.LoadKDString("系统变量", "002406030017401"), 2052);
                            filterFields.Add(contentFilterField.GetJSONObject());
                            break;
                        }
                    case "Variable":
                        {
                            contentFilterField.EntityCaption = new LocaleValue(ResManager.LoadKDString("流程变量", "002406030017347"), 2052);
                            filterFields.Add(contentFilterField.GetJSONObject());
                            break;
                        }
                    case "ProcInfo":
                        {
                            contentFilterField.EntityCaption = new LocaleValue(ResManager.LoadKDString("流程信息", "002406030017407"), 2052);
                            filterFields.Add(contentFilterField.GetJSONObject());
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// 初始化过滤列表
        /// </summary>
        /// <param name="listFilterModel"></param>
        private void InitialFilterGrid(ListFilterModel listFilterModel)
        {
            // Starts from the header's filter fields and appends those of every sub-head entity;
            // entry entities are not added.
            JSONArray filterFields = listFilterModel.FilterObject.GetFilterFieldListByEntityKey("FBILLHEAD");
            //过滤字段
            string entityKeys = ",FBillHead,SystemVariables,Variable,ProcInfo,";
            var entrys = listFilterModel.BusinessInfo.Entrys.Where((Entity o) => o is SubHeadEntity).ToList();
            foreach (var entry in entrys)
            {
                filterFields.AddRange(listFilterModel.FilterObject.GetFilterFieldListByEntityKey(entry.Key));
                entityKeys += entry.Key + ",";
            }

            //排除无法使用的字段.
            var validFilterFields = new JSONArray();
            bool isStandardVer = this.Context.IsStandardEdition();
            {
                // SupportField drops check-box fields, and organization fields on the standard
                // edition.
                List<object> validFields = filterFields.Where((t) => SupportField(listFilterModel, t, isStandardVer)).ToList();
                validFilterFields.AddRange(validFields);
                // The template for placeholders is the model's first filter field; without one
                // GetExceptFieldName returns nothing.
                var exceptFields = GetExceptFieldName(validFilterFields, listFilterModel.FilterObject.AllFilterFieldList.FirstOrDefault());
                exceptFields.ForEach((FilterField m) =>
                {
                    // Placeholders are also added to the model's filter object, so restored rows
                    // and the SQL built in GetFilterSQL can resolve these names.
                    _listFilterModel.FilterObject.AddField(m);
                });

                validFilterFields.AddRange(exceptFields.ConvertAll<JSONObject>((FilterField m) => m.GetJSONObject()));
                _listFilterModel.FilterObject.SetSelectEntity(entityKeys);

                var filterGrid = View.GetControl<FilterGrid>(CommonFilterConst.ControlKey_FilterGrid);
                filterGrid.SetFilterFields(validFilterFields);
                filterGrid.SetSelectEntities(entityKeys);
                //如果之前有展示条件，则还原其原有条件
                if (!string.IsNullOrWhiteSpace(_filterExpression))
                {
                    // Restored only after the placeholders exist, so saved rows that name vanished
                    // fields still appear, captioned as missing.
                    _listFilterModel.FilterObject.Setting = this._filterExpression;
                    filterGrid.SetFilterRows(_listFilterModel.FilterObject.GetFilterRows());
                }
            }
        }

        /// <summary>
        /// 添加不存在于表单元数据中的字段（例如变量或单据头单据抬头中不存在的字段）
        /// </summary>
        /// <param name="validFields"></param>
        /// <param name="filterField"></param>
        /// <returns></returns>
        private List<FilterField> GetExceptFieldName(JSONArray validFields, FilterField filterField)
        {
            List<FilterField> exceptFields = new List<FilterField>();
            // Returns an empty list when there is no saved setting or no template field, so only a
            // saved grid can produce placeholders.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(_filterExpression)
                || filterField == null)
                return exceptFields;

            var filterRows = JSONArray.Parse(_filterExpression);

            if (ListUtils.IsEmpty(filterRows))
                return exceptFields;

            // Each saved row is read as a dictionary and its "FieldName" taken; a row without that
            // key would throw here.
            var allFields = filterRows.Select(m => ObjectUtils.Object2String((m as Dictionary<string, object>)["FieldName"])).ToList();
            var validFieldNames = validFields.Select(m => ObjectUtils.Object2String((m as JSONObject)["FieldName"])).ToList();
            // Case-insensitive set difference, which also removes duplicates. For example, saved
            // names [F_A, f_x] against valid [F_A] leave [f_x].
            var exceptFieldNames = allFields.Except(validFieldNames, StringComparer.OrdinalIgnoreCase).ToList();

            string propertyNotExist = ResManager.LoadKDString("(字段不存在)", "002406030033560");

            foreach (var fieldName in exceptFieldNames)
            {
                // Each placeholder copies editor, compare group, default compare, storage type and
                // element type from the template, so it edits like that field; its caption adds
                // the localized "(字段不存在)" label, for example "f_x(字段不存在)".
                FilterField tmpField = new FilterField()
                {
                    Key = fieldName,
                    FieldName = fieldName,
                    Caption = new LocaleValue(fieldName + propertyNotExist),
                    EntityKey = "FBILLHEAD",
                    Editor = filterField.Editor,
                    CompareGroupID = filterField.CompareGroupID,
                    DefaultCompareID = filterField.DefaultCompareID,
                    FieldType = filterField.FieldType,
                    ElementTypeID = filterField.ElementTypeID
                };
                exceptFields.Add(tmpField);
            }

            return exceptFields;
        }

        private static bool SupportField(ListFilterModel listFilterModel, object t, bool isStandardVer)
        {
            // Looks the name up in the bill's business info; a name not found there, such as a
            // variable, gives null, fails both type tests and is kept.
            var fieldName = ((JSONObject)t)["FieldName"].ToString();
            Field field = listFilterModel.BillBusinessInfo.GetField(fieldName);

            if (field is CheckBoxField)
                return false;
            //标准版不支持组织控件条件筛选.
            if (isStandardVer && field is OrgField)
                return false;

            return true;
        }

        #endregion

        /// <summary>选择表单时</summary>
        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            // Reacts only to filter grid edits; the new grid setting is turned into SQL before
            // both are written to the model.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FFilterGrid"))
            {
                string filterSetting = e.Value != null ? e.Value.ToString() : "";

                string filterSql;
                try
                {
                    // Success clears the session error message; a business exception stores its
                    // message there instead and leaves the SQL empty, while other exceptions
                    // propagate.
                    filterSql = this.GetFilterSQL(filterSetting);

                    this.View.Session["FILTERSQL_ERRORMSG"] = null;

                }
                catch (KDBusinessException ex)
                {
                    filterSql = "";
                    this.View.Session["FILTERSQL_ERRORMSG"] = ex.Message;
                }

                //更新过滤条件和过滤表达式数据
                Model.BeginIniti();
                // Expression and SQL are written together, so after a failed conversion the model
                // holds the new setting with empty SQL.
                this.Model.SetValue("FFilterExpression", filterSetting);
                this.Model.SetValue("FFilterSQL", filterSql);
                Model.EndIniti();
            }

        }
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // Seeds the model from the open parameters before the tree is built.
            this.Model.SetValue("FFilterExpression", _filterExpression);
            this.Model.SetValue("FExpression", _conditionExpression);
            // Building the tree here fills _allExpressionItem, _expandNodeIds and _dctFuncDesc,
            // which the lines below and the ExpressionChanged handler use.
            this._treeview.SetRootNode(this.GetExpressionTreeData());
            this._treeview.SetRootVisible(false);

            _expandNodeIds.ForEach((string n) => _treeview.InvokeControlMethod("ExpandNode", n));

            List<string> checkedId = new List<string>();
            foreach (var v in _allExpressionItem)
            {
                // Matches each item as a whole token, not after a word character or dot and not
                // before a word character. For example, "FQty" matches "FQty>10" but not
                // "FQtyEx>10" or "A.FQty>10", while "FMaterialId.FName" matches
                // "FMaterialId.FName=='x'".
                if (Regex.IsMatch(_conditionExpression, $@"(?<![\w.]){Regex.Escape(v)}(?!\w)"))
                {
                    checkedId.Add(v);
                }
            }
            if (checkedId.Count != 0)
            {
                // Sends the matched ids to the client only when at least one was found.
                View.AddAction("AddExpressionItem", checkedId);
            }
        }

        /// <summary>绑定数据</summary>
        /// <param name="e">参数.</param>
        public override void AfterBindData(EventArgs e)
        {
            // Order matters: metadata first, then compare types from it, then the field list,
            // whose model also reads that metadata.
            this.InitialFilterMetaData();
            this.InitialFilterGrid();
            this.FillFilterGridData(this._formId);
        }

        /// <summary>选择表单时筛设置字段类型和值选项框</summary>
        public override void BeforeFilterGridF7Select(BeforeFilterGridF7SelectEventArgs e)
        {
            // Hands the cached list model to lookups opened from the grid; it stays null when the
            // form id is empty.
            e.CommonFilterModel = this._listFilterModel;
        }

        /// <summary>选择变量时出现描述</summary>
        /// <param name="e"></param>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);
            string nodeId = e.NodeId;
            // The root node carries no remark.
            if (nodeId == "root")
                return;
            string remarks;
            // Only function nodes with an entry get a new remark; for any other node the label
            // keeps its previous text, though the view is still refreshed.
            if (_dicLabelRemarks.TryGetValue(nodeId, out remarks))
            {
                this.View.GetControl("FLabelRemarks").SetValue(remarks);
            }
            this.View.UpdateView("FLabelRemarks");
        }

        /// <summary>
        /// 获取过滤条件  
        /// </summary>
        /// <param name="strFilterSetting"></param>
        /// <returns></returns>
        private string GetFilterSQL(string strFilterSetting)
        {
            // Empty SQL when there is no setting, no model, or no filter field list, for example
            // when the form id was empty.
            if (StringUtils.IsEmpty(strFilterSetting) || _listFilterModel == null || _listFilterModel.FilterObject.AllFilterFieldList == null)
            {
                return string.Empty;
            }

            var filterObject = _listFilterModel.FilterObject;
            // Assigning the setting rebuilds the filter rows from it; the rows are then filtered
            // for SQL generation only.
            filterObject.Setting = strFilterSetting;

            //避免过滤行中过长的文本与后续其他字段冲突而导致不再生效,这里暂时过滤掉
            List<FilterRow> lstAllFilterRow = filterObject.FilterRows;
            filterObject.FilterRows = lstAllFilterRow.Where((FilterRow row) =>
            {
                // Drops "in" rows with a blank value and keeps every other row. For example, [FQty
                // > 1, FStatus in (blank)] leaves only the first, and FilterCount becomes 1.
                return !StringUtils.EqualsIgnoreCase(row.CompareType.Operate, "in") || !string.IsNullOrWhiteSpace(row.Value);
            }).ToList();

            this.View.OpenParameter.SetCustomParameter("FilterCount", filterObject.FilterRows.Count);

            //获取SQLString
            var filterSql = filterObject.GetFilterSQLString(this.Context, TimeServiceHelper.GetSystemDateTime(this.Context));

            // Puts the full row list back, so the blank "in" rows stay in the filter object after
            // the SQL is built.
            filterObject.FilterRows = lstAllFilterRow;

            return filterSql;
        }
    }
}
