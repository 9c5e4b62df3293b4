/*
 * Stores an evaluation result with a status typed by the pre-meeting status enum and an integer
 * overtime value.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 评价结果表
    /// </summary>
    public class T_HM_EVALUATE_RESULT : EntityBase
    {
        public FOPreMeetingStatusEnum STATUS { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
