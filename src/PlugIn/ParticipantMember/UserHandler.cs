/*
 * Configures the participant-member handler for single users by supplying the batch-selection
 * form, the combination form, the user entry entity and field, and the filter for selectable
 * users, which keeps rows with FFORBIDSTATUS 'A' and FUserType '1' and excludes one fixed FUserID.
 */
namespace Kingdee.BOS.IBPM.PlugIn.ParticipantMember
{
    using Kingdee.BOS.IBPM.Model.Element;

    /// <summary>
    /// 单个用户构建成的流程参与人类型处理程序
    /// </summary>
    public class UserHandler : BaseHandler<UserMember>
    {
        internal const string UserFormId = "WF_D_ParticipantUser";
        internal const string UserMembersFormId = "WF_D_UserMembers";
        internal const string ENTITYKEY = "FEntityUser";
        internal const string FILTERSTRING = "FUserID <> 16394  AND FFORBIDSTATUS = 'A' AND FUserType = '1'";

        public override string BatchSettingFormId => UserMembersFormId;

        public override string CombinationFormId => UserFormId;

        public override string EntityKey => ENTITYKEY;

        public override string FieldKey => "FUserId";

        public override string Filter => FILTERSTRING;
    }
}
