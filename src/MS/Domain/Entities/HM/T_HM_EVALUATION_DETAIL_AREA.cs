using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价计划明细区域: an area of a plan detail.
    /// </summary>
    public class T_HM_EVALUATION_DETAIL_AREA : EntityBase
    {
        public Guid? DETAIL_ID { get; set; }

        public Guid? AREA_ID { get; set; }
    }
}
