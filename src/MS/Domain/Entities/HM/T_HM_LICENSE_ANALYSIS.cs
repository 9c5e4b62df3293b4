/*
 * Stores a licensed task analysis with its publish state, typed by the pre-meeting status enum,
 * and an overtime value.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 许可任务分析
    /// </summary>
    public class T_HM_LICENSE_ANALYSIS : EntityBase
    {
        public FOPreMeetingStatusEnum IS_PUBLISH { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
