using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价计划: a risk evaluation plan.
    /// </summary>
    public class T_HM_EVALUATION_PLAN : EntityBase
    {
        public DateTime? EVALUATION_DATE { get; set; }

        public FOPreMeetingStatusEnum STATUS { get; set; }

        public string DOCUMENT_NAME { get; set; }

        public Guid? RELEASE_USER_ID { get; set; }
    }
}
