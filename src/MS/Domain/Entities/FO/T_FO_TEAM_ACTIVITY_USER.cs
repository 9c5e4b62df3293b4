using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 班组安全活动人员: a member of a team safety activity.
    /// </summary>
    public class T_FO_TEAM_ACTIVITY_USER : EntityBase
    {
        public Guid? TEAM_ACTIVITY_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public int ATTEND_STATUS { get; set; }

        public int SIGN_IN_STATUS { get; set; }
    }
}
