/*
 * Configures the participant-member handler for roles: it names the batch-selection form, the
 * combination form, and the entry entity and role field that hold members, and it supplies a
 * filter that admits only roles whose FFORBIDSTATUS is 'A'.
 */
namespace Kingdee.BOS.IBPM.PlugIn.ParticipantMember
{
    using Kingdee.BOS.IBPM.Model.Element;

    public class RoleHandler : BaseHandler<RoleMember>
    {
        internal const string RoleFormId = "WF_D_ParticipantRole";
        internal const string RoleMembersFormId = "WF_D_RoleMembers";
        internal const string ENTITYKEY = "FEntityRole";
        internal const string FILTERSTRING = "FFORBIDSTATUS = 'A'";

        public override string BatchSettingFormId => RoleMembersFormId;

        public override string CombinationFormId => RoleFormId;

        public override string EntityKey => ENTITYKEY;

        public override string FieldKey => "FRoleId";

        public override string Filter => FILTERSTRING;
    }
}
