/*
 * Answers version questions for one process definition. Both public methods read its versions
 * through GetProcVersions: one computes the next version number, the other tests whether a given
 * number is taken.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.IBPM.ServiceHelper
{
    /// <summary>
    /// 流程版本（IBPM_ProcVersion）服务
    /// </summary>
    public static class ProcVersionServiceHelper
    {
        private const string ProcVersionFormId = "IBPM_ProcVersion";

        /// <summary>
        /// 流程的下一个版本号：已发布的整数版本号的最大值加1，没有版本时为1
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="procDefId"></param>
        /// <returns></returns>
        public static string GetVersion(Context ctx, string procDefId)
        {
            int maxVersion = 0;
            foreach (DynamicObject procVersion in GetProcVersions(ctx, procDefId))
            {
                int version;
                // Text that is not an integer is skipped, so versions "1", "3" and "beta" give
                // "4", and a definition with no versions gives "1".
                if (int.TryParse(ObjectUtils.Object2String(procVersion["Version"]), out version) && version > maxVersion)
                {
                    maxVersion = version;
                }
            }
            return (maxVersion + 1).ToString();
        }

        /// <summary>
        /// 流程是否已有该版本号
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="procDefId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsExistVersion(Context ctx, string procDefId, string version)
        {
            return GetProcVersions(ctx, procDefId)
                .Any(t => StringUtils.EqualsIgnoreCase(ObjectUtils.Object2String(t["Version"]), version));
        }

        private static IEnumerable<DynamicObject> GetProcVersions(Context ctx, string procDefId)
        {
            // Loads every record of the version form and filters in memory by ProcDefId, compared
            // ignoring case.
            return BusinessDataServiceHelper.Load(ctx, ProcVersionFormId)
                .Where(t => StringUtils.EqualsIgnoreCase(ObjectUtils.Object2String(t["ProcDefId"]), procDefId));
        }
    }
}
