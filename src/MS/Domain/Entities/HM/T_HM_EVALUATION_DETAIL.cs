using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价计划明细: the risks or hazards of a plan that one department evaluates.
    /// </summary>
    public class T_HM_EVALUATION_DETAIL : EntityBase
    {
        public Guid? PLAN_ID { get; set; }

        public HMRiskTypeEnmu RISK_TYPE { get; set; }

        public Guid? CHARGE_USER_ID { get; set; }

        public DateTime? START_TIME { get; set; }

        public DateTime? END_TIME { get; set; }

        public HMCycleEnum CYCLE { get; set; }

        public string LEVEL { get; set; }
    }
}
