using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价计划明细辨识对象: an identifying object of a plan detail.
    /// </summary>
    public class T_HM_EVALUATION_DETAIL_IDENTIFYING : EntityBase
    {
        public Guid? DETAIL_ID { get; set; }

        public Guid? IDENTIFYING_ID { get; set; }
    }
}
