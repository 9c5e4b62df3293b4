/*
 * Stores a job task identification with its publish state, typed by the pre-meeting status enum,
 * and an overtime value.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业任务识别
    /// </summary>
    public class T_HM_JOBTASK_IDENTIFY : EntityBase
    {
        public FOPreMeetingStatusEnum IS_PUBLISH { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
