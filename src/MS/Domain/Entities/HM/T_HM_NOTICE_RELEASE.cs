/*
 * Stores the release of a risk evaluation plan: its release state, an overtime value and the plan
 * it releases.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价计划发布
    /// </summary>
    public class T_HM_NOTICE_RELEASE : EntityBase
    {
        public FOPreMeetingStatusEnum RELEASE_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }

        /// <summary>
        /// Unlike most ids here, this one is not nullable, so a release always carries a plan id
        /// value.
        /// </summary>
        public Guid EVALUATION_PLAN_ID { get; set; }
    }
}
