/*
 * Gives a typed view over a process version data package. A new instance starts with an empty
 * package of the IBPM_ProcVersion type, and every property reads or writes one named entry of
 * DataEntity, so the package can be filled through the properties and then handed on as
 * DataEntity.
 */
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.Model.Designer
{
    /// <summary>
    /// 流程版本（IBPM_ProcVersion），属性读写其数据包
    /// </summary>
    public class ProcVersionModel
    {
        internal const string FormId = "IBPM_ProcVersion";

        public ProcVersionModel()
        {
            this.DataEntity = new DynamicObject(new DynamicObjectType(FormId));
        }

        /// <summary>
        /// 数据包
        /// </summary>
        public DynamicObject DataEntity { get; private set; }

        /// <summary>
        /// 版本内码
        /// </summary>
        public string ProcVerId
        {
            get { return ObjectUtils.Object2String(this.DataEntity["Id"]); }
            set { this.DataEntity["Id"] = value; }
        }

        /// <summary>
        /// 流程定义内码
        /// </summary>
        public string ProcDefId
        {
            get { return ObjectUtils.Object2String(this.DataEntity["ProcDefId"]); }
            set { this.DataEntity["ProcDefId"] = value; }
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get { return ObjectUtils.Object2String(this.DataEntity["Version"]); }
            set { this.DataEntity["Version"] = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public LocaleValue Description
        {
            // Yields null when the stored entry is missing or is not a LocaleValue.
            get { return this.DataEntity["Description"] as LocaleValue; }
            set { this.DataEntity["Description"] = value; }
        }

        /// <summary>
        /// 启用状态，数据包中存其值的文本（"0"禁用，"1"启用）
        /// </summary>
        public EnableStatus EnableStatus
        {
            // Convert.ToInt32 turns the stored text "1" into 1 before the cast and a missing value
            // into 0; text that is not a number throws FormatException, and a number outside the
            // enum still casts.
            get { return (EnableStatus)Convert.ToInt32(this.DataEntity["EnableStatus"]); }
            // Stores the numeric text, so an enum value of 1 is written as "1", not as the enum
            // name.
            set { this.DataEntity["EnableStatus"] = ((int)value).ToString(); }
        }

        /// <summary>
        /// 流程定义XML
        /// </summary>
        public string DefinitionXml
        {
            get { return ObjectUtils.Object2String(this.DataEntity["DefinitionXml"]); }
            set { this.DataEntity["DefinitionXml"] = value; }
        }

        /// <summary>
        /// 流程设计XML
        /// </summary>
        public string DesignerXml
        {
            get { return ObjectUtils.Object2String(this.DataEntity["DesignerXml"]); }
            set { this.DataEntity["DesignerXml"] = value; }
        }

        /// <summary>
        /// 创建人内码
        /// </summary>
        public long CreatorId
        {
            // Stored as a long and read back through Object2Int64.
            get { return ObjectUtils.Object2Int64(this.DataEntity["CreatorId"]); }
            set { this.DataEntity["CreatorId"] = value; }
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreateDate
        {
            // A missing value reads as DateTime.MinValue; Convert.ToDateTime accepts a stored
            // DateTime or parsable text.
            get { return Convert.ToDateTime(this.DataEntity["CreateDate"]); }
            set { this.DataEntity["CreateDate"] = value; }
        }
    }
}
