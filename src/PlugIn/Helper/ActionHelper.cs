/*
 * Ensures an IBPM action record and each of its condition-type entry rows point at saved condition
 * records, and creates and saves a new condition bill wherever a link is missing.
 * FixActionCondition reads the action header and its entry rows straight from the database tables.
 * It calls CreateCondition for every empty link and writes the new ids back with parameterized
 * UPDATE statements. CreateCondition builds a new bill of the IBPM_Condition form in memory
 * through a BillModel, sets its target form and a time-based temporary name, saves it through the
 * platform save service, and returns the saved data object, whose Id then serves as the link
 * value.
 */
namespace Kingdee.BOS.IBPM.PlugIn.Helper
{
    using Kingdee.BOS;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Model.Bill;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.ServiceHelper;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Kingdee.BOS.Business.DynamicForm.DefaultValue;
    using Kingdee.BOS.Core.List.PlugIn;
    using Kingdee.BOS.Core.Validation;
    public static class ActionHelper
    {
		/// <summary>
        /// 补齐操作信息，如果起始、完成、取消条件为空，则自动创建
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="pk"></param>
        public static void FixActionCondition(AbstractDynamicFormPlugIn plugin, String pk)
        {
            String strTmpSql = $"SELECT FSTARTCONDITIONID, FFORMID FROM T_IBPM_ACTION WHERE FID = @FID";
            // First() throws if no T_IBPM_ACTION row has this FID, so pk must identify an existing
            // action; the header's form id is read here because every condition created below
            // targets that same form.
            var dtAction = DBServiceHelper.ExecuteDynamicObject(plugin.View.Context, strTmpSql, null, null, System.Data.CommandType.Text, new SqlParam("@FID", KDDbType.String, pk)).First();
            // A null or non-numeric start condition id converts to 0, which counts as not set.
            Int64 startConditionId = ObjectUtils.Object2Int64(dtAction["FSTARTCONDITIONID"], 0);
            var formId = dtAction["FFORMID"].ToString();
            if (startConditionId == 0)
            {
                var conditionObj = CreateCondition(plugin.Context, formId, pk);
                // The Id of the data object saved by CreateCondition becomes the action's start
                // condition link.
                var startConditionPK = conditionObj["Id"];
                strTmpSql = "UPDATE T_IBPM_ACTION SET FSTARTCONDITIONID = @FSTARTCONDITIONID WHERE FID = @FID";
                DBServiceHelper.Execute(plugin.Context, strTmpSql, new List<SqlParam>()
                    {
                        new SqlParam("@FSTARTCONDITIONID", KDDbType.String, startConditionPK),
                        new SqlParam("@FID", KDDbType.String, pk)
                    });
            }
            // Entry rows are read separately because each one can carry its own start condition
            // and completion condition.
            strTmpSql = $"SELECT FENTRYID, FCONDITIONID, FCOMPLETECONDITION, FCONDITIONTYPE FROM T_IBPM_ACTIONENTRY WHERE FID = @FID";
            DynamicObjectCollection doc = DBServiceHelper.ExecuteDynamicObject(plugin.View.Context, strTmpSql,
                null, null, System.Data.CommandType.Text, new SqlParam("@FID", KDDbType.String, pk));
            foreach (var dr in doc)
            {
                String entryId = dr["FENTRYID"].ToString();
                Int64 conditionId = ObjectUtils.Object2Int64(dr["FCONDITIONID"], 0);
                Int64 completeConditionId = ObjectUtils.Object2Int64(dr["FCOMPLETECONDITION"], 0);
                var condType = dr["FCONDITIONTYPE"].ToString();
                // Only entries whose condition type is IBPM_Condition get condition records;
                // entries of any other type are left as they are.
                if (condType != "IBPM_Condition")
                {
                    continue;
                }
                // A row is rewritten only when at least one of its links is not positive, so
                // running this again on a complete action makes no entry updates.
                if (conditionId <=0 || completeConditionId <= 0)
                {
                    if (conditionId == 0)
                    {
                        var conditionObj = CreateCondition(plugin.Context, formId, pk);
                        conditionId = ObjectUtils.Object2Int64(conditionObj["Id"], 0);
                    }
                    if (completeConditionId == 0)
                    {
                        var conditionObj = CreateCondition(plugin.Context, formId, pk);
                        completeConditionId = ObjectUtils.Object2Int64(conditionObj["Id"], 0);
                    }
                    // Both columns are written together, so an id that was already present is
                    // written back unchanged alongside the new one.
                    strTmpSql = "update T_IBPM_ACTIONENTRY set FCONDITIONID = @FCONDITIONID, FCOMPLETECONDITION = @FCOMPLETECONDITION where FENTRYID = @FENTRYID";
                    DBServiceHelper.Execute(plugin.Context, strTmpSql, new List<SqlParam>()
                    {
                        new SqlParam("@FCONDITIONID", KDDbType.String, conditionId),
                        new SqlParam("@FCOMPLETECONDITION", KDDbType.String, completeConditionId),
                        new SqlParam("@FENTRYID", KDDbType.String, entryId)
                    });
                }
            }
        }

        /// <summary>
        /// 创建并保存条件数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetFormId"></param>
        /// <param name="pk"></param>
        /// <returns></returns>
        /// <exception cref="KDException"></exception>
        public static DynamicObject CreateCondition(Context ctx, Object targetFormId, String pk = "")
        {
            // Loads the condition form's metadata so that the model and the save service both work
            // against its BusinessInfo.
            string conditionFormId = "IBPM_Condition";
            Kingdee.BOS.Core.Metadata.FormMetadata meta = (Kingdee.BOS.Core.Metadata.FormMetadata)Kingdee.BOS.ServiceHelper.MetaDataServiceHelper.Load(ctx, conditionFormId);

            // The provider supplies the default-value calculator and the model plug-in proxy that
            // BillModel uses when it builds a new bill with default field values.
            FormServiceProvider provider = new FormServiceProvider();
            provider.Add(typeof(Kingdee.BOS.Core.DynamicForm.IDefaultValueCalculator), new DefaultValueCalculator());
            provider.Add(typeof(Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormModelPlugInProxy), new ListModelPlugInProxy());
            BillModel model = new BillModel();
            model.SetContext(ctx, meta.BusinessInfo, provider);
            // Runs after SetContext so that the new bill in DataObject is built from the condition
            // form's metadata.
            model.CreateNewData();
            DynamicObject data = model.DataObject;
            //创建条件操作
            model.SetValue("FTagetForm", targetFormId);
            // The name is tmp_ followed by the current local time down to milliseconds, so
            // conditions created in separate milliseconds get distinct names.
            data["Name"] = new LocaleValue("tmp_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            ISaveService saveService = Kingdee.BOS.Contracts.ServiceFactory.GetSaveService(ctx);

            // After this save, callers read the saved record's primary key back from data["Id"].
            IOperationResult result = saveService.Save(ctx, meta.BusinessInfo, new DynamicObject[] { data });

            if (result.IsSuccess == false)
            {
                // Operation messages and validation messages are combined into the KDException
                // text, so a failed save aborts the caller before it writes any link.
                string error = String.Join("\r\n", result.OperateResult.Select(r => r.Message));
                error += String.Join("\r\n", result.ValidationErrors.Select(r => r.Message));
                throw new KDException("BOS", error);
            }
            return data;
        }
    }
}
