/*
 * Stores an occupational hazard identification task with a pre-meeting status enum state and an
 * integer overtime value.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 职业危害辨识任务
    /// </summary>
    public class T_HM_HAZARD_TASK : EntityBase
    {
        public FOPreMeetingStatusEnum STATUS { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
