using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 年度风险评价计划审核表
    /// </summary>
    public class T_HM_EVALUATION_PLAN : EntityBase
    {
        public FOPreMeetingStatusEnum STATUS { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
