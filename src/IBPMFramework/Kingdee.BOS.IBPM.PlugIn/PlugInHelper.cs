/*
 * Shared static helpers for the IBPM plug-ins. They open the flow-designer form in a new tab, open
 * a modal list for picking bills, route text and operation logs, and clear entry rows. They also
 * read the id held in a basedata field and build the operation pick-lists for a form. Both list
 * builders load the form's metadata, collect the ids of operation types that have a service invoke
 * class, and keep only the form operations that match those ids. The only shared state is the
 * read-only set of excluded operations, which both builders use.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.IBPM.Model;
using Kingdee.BOS.Log;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.IBPM.PlugIn
{
    internal static class PlugInHelper
    {
        /// <summary>
        /// Operation codes that are never offered in either operation list. The set ignores case,
        /// so "printexport" is excluded as well.
        /// </summary>
        private static readonly HashSet<string> ExceptOperations = new HashSet<string>(new[] { "PrintExport", "DoNothingFileOnLineView", "DoNothingFileDownLoad", "DoNothingFileOnLinePrint", "DoNothingNotePrintSetAlluser" }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens the designer with the process definition id as "pkValue" and an empty "versionId".
        /// The tab caption ends with procDefName.
        /// </summary>
        internal static void ShowProcessDesignerEditor(IDynamicFormView view, string procDefId, string procDefName)
        {
            var showPara = new DynamicFormShowParameter { FormId = "BOS_FLowDesigner" };
            showPara.Caption = $"流程设计器-{procDefName}";
            showPara.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.MainNewTabPage;
            showPara.CustomParams.Add("editType", "0");
            showPara.CustomParams.Add("pkValue", procDefId);
            showPara.CustomParams.Add("domainid", "360");
            showPara.CustomParams.Add("versionId", "");
            view.ShowForm(showPara);
        }

        /// <summary>
        /// Any non-null exception forces the Error level, even when logType is Information. Warning
        /// and Information both map to Info, and every other type falls through to Debug. ctx is
        /// not used.
        /// </summary>
        internal static void WriteTxtLog(Kingdee.BOS.Context ctx, LogType logType, string subSystem, string message, Exception ex = null)
        {
            if (ex != null || logType == LogType.Error)
            {
                Logger.Error(subSystem, message, ex);
                return;
            }

            if (logType == LogType.Warning || logType == LogType.Information)
            {
                Logger.Info(subSystem, message);
                return;
            }

            Logger.Debug(subSystem, message);
        }

        internal static void WriteOperateLog(Context ctx, string formId, string keyValue, LocaleValue operateName, string description)
        {
            // The entry is always tagged with sub-system "IBPM" and no operating environment.
            var logObj = new LogObject()
            {
                ObjectTypeId = formId,
                pkValue = keyValue,
                SubSystemId = "IBPM",
                Environment = OperatingEnvironment.None,
                OperateName = operateName,
                Description = description,
            };
            LogServiceHelper.WriteLog(ctx, logObj);
        }

        internal static void DeleteEntryRows(IDynamicFormView view, string entryKey)
        {
            var entryRowCount = view.Model.GetEntryRowCount(entryKey);
            // Rows are deleted from the last index down so the indexes still to be visited stay
            // valid. With 3 rows it deletes 2, then 1, then 0. Going upward would shift the old
            // row 1 into index 0 after the first delete, so every other row would be skipped.
            for (var rowIndex = entryRowCount - 1; rowIndex >= 0; rowIndex--)
            {
                view.Model.DeleteEntryRow(entryKey, rowIndex);
            }
        }

        /// <summary>
        /// Returns the value at index 0 of the DynamicObject stored in the field, which callers use
        /// as the id. It returns null when the model is null, the field is empty, or the value is
        /// not a DynamicObject.
        /// </summary>
        internal static object GetBasedataFieldId(this IDynamicFormModel model, string basedataFieldKey)
        {
            if (model == null)
            {
                return null;
            }

            var basedataField = model.GetValue(basedataFieldKey) as Kingdee.BOS.Orm.DataEntity.DynamicObject;
            if (basedataField != null)
            {
                return basedataField[0];
            }

            return null;
        }

        /// <summary>
        /// The entry-row form of the overload above. A negative row returns null before GetValue is
        /// called.
        /// </summary>
        internal static object GetBasedataFieldId(this IDynamicFormModel model, string basedataFieldKey, int row)
        {
            if (model == null || row < 0)
            {
                return null;
            }

            var basedataField = model.GetValue(basedataFieldKey, row) as Kingdee.BOS.Orm.DataEntity.DynamicObject;
            if (basedataField != null)
            {
                return basedataField[0];
            }

            return null;
        }

        internal static List<PrivateEnumItem> BuildOperationEnumList(Context ctx, string formId)
        {
            // The list always starts with one blank item, so callers get an empty first choice
            // even when the metadata cannot be loaded.
            var operationEnumList = new List<PrivateEnumItem> { new PrivateEnumItem() };
            var meta = MetaDataServiceHelper.Load(ctx, formId, true) as FormMetadata;
            if (meta == null)
            {
                return operationEnumList;
            }

            // Loads every operation type but selects only FID and FServiceInvokeClass. Types with
            // a blank invoke class are dropped, and the remaining ids are matched against each
            // form operation's OperationId.
            var formOperationAll = BusinessDataServiceHelper.Load(ctx, "BOS_FormOperationType",
                                    SelectorItemInfo.CreateItems("FID,FServiceInvokeClass"))
                                    .Where(m =>
                                    {
                                        return !string.IsNullOrWhiteSpace(Convert.ToString(m["ServiceInvokeClass"]));
                                    })
                                    .Select(m =>
                                    {
                                        return Convert.ToInt64(m["Id"]);
                                    }).ToList();
            var formOperations = meta.BusinessInfo.GetForm().FormOperations;
            operationEnumList.AddRange(formOperations
            .Where(m =>
            {
                return m != null && formOperationAll.Contains(m.OperationId) && !ExceptOperations.Contains(m.Operation);
            }).ToList()
            .ConvertAll(m =>
            {
                // Id and Value both carry the operation code, and Caption carries its display
                // name.
                return new PrivateEnumItem { Id = m.Operation, Value = m.Operation, Caption = m.OperationName };
            }));
            return operationEnumList;
        }
        /// <summary>
        /// 构建调用服务操作集合列表
        /// </summary>
        internal static List<PrivateEnumItem> BuildOperationEnumListForInvokeServiceOperation(Context ctx, string formId)
        {
            // Works like BuildOperationEnumList, with one extra narrowing of the form's operations
            // before the shared filter and conversion run.
            var operationEnumList = new List<PrivateEnumItem> { new PrivateEnumItem() };
            var meta = MetaDataServiceHelper.Load(ctx, formId, true) as FormMetadata;
            if (meta == null)
            {
                return operationEnumList;
            }

            var formOperationAll = BusinessDataServiceHelper.Load(ctx, "BOS_FormOperationType",
                                    SelectorItemInfo.CreateItems("FID,FServiceInvokeClass"))
                                    .Where(m =>
                                    {
                                        return !string.IsNullOrWhiteSpace(Convert.ToString(m["ServiceInvokeClass"]));
                                    })
                                    .Select(m =>
                                    {
                                        return Convert.ToInt64(m["Id"]);
                                    }).ToList();
            var formOperations = meta.BusinessInfo.GetForm().FormOperations;
            #region 备注说明
            //1	暂存
            //9	提交
            //45 启动工作流
            //暂存、提交和启动工作流按钮添加自定义表单操作，点击暂存、提交或启动工作流后执行自定义表单操作
            //如果仅提交单据才会关联服务参数，那么只过滤"暂存""提交""启动工作流"3个表单操作，由于有智能服务参数会自动添加暂存、提交和启动工作流3个表单操作       
            #endregion

            long[] whiteList = { 1, 9, 45 };
            // Keeps an operation when its OperationId is in whiteList or its Name starts with
            // "IBPM_". That prefix check is case-sensitive, and a null Name fails it.
            formOperations = formOperations.Where(r => whiteList.Contains(r.OperationId) || (r.Name != null && r.Name.StartsWith("IBPM_"))).ToList();
            operationEnumList.AddRange(formOperations
            .Where(m =>
            {
                return m != null && formOperationAll.Contains(m.OperationId) && !ExceptOperations.Contains(m.Operation);
            }).ToList()
            .ConvertAll(m =>
            {
                return new PrivateEnumItem { Id = m.Operation, Value = m.Operation, Caption = m.OperationName };
            }));
            return operationEnumList;
        }
        /// <summary>
        /// 显示引入单据列表
        /// </summary>
        internal static void ShowRefForm(IDynamicFormView view, string formId, string filterString)
        {            
            var para = new Kingdee.BOS.Core.List.ListShowParameter();            
            para.IsShowFilter = false;
            para.IsUseDefaultScheme = true;
            para.IsShowUsed = true;
            para.Width = 900;
            para.Height = 450;
            para.FormId = formId;
            // A fresh GUID in "N" format (32 hex digits, no hyphens) gives each opened list its
            // own page id, so repeated calls do not reuse a page.
            para.PageId = Guid.NewGuid().ToString("N");
            para.OpenStyle.ShowType = ShowType.Modal;
            // filterString becomes the list filter as given. The filter panel is hidden, so the
            // user cannot change it.
            para.ListFilterParameter.Filter = filterString;
            para.CustomParams["UseDefaultScheme"] = "1";
            view.ShowForm(para);           
        }
    }
}
