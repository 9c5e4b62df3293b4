using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.PP.Domain.Entities.TK
{
    /// <summary>
    /// 培训计划指标账户: an account (ACCOUNT_ID) that a department's training figures are kept under, of an account type and an indicator kind.
    /// </summary>
    public class T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT : EntityBase
    {
        public Guid? ACCOUNT_ID { get; set; }

        public Guid DEPARTMENT_ID { get; set; }

        public QxptAccountType QXPT_TYPE { get; set; }

        public IndicatorTargetType TARGET_TYPE { get; set; }
    }
}
