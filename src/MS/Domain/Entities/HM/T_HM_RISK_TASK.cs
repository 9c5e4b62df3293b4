/*
 * Stores a hazard source or risk identification task with a pre-meeting status enum state and an
 * overtime value.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 危险源/风险辨识任务
    /// </summary>
    public class T_HM_RISK_TASK : EntityBase
    {
        public FOPreMeetingStatusEnum STATUS { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
