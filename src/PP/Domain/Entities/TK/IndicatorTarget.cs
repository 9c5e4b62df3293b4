using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.PP.Domain.Entities.TK
{
    /// <summary>
    /// 指标: a statistic shown on a screen (TARGET_TYPE), computed from the training-plan indicators of one account type (QXPT_TYPE).
    /// </summary>
    public class IndicatorTarget : EntityBase
    {
        public string TARGET_TYPE { get; set; }

        public Guid STATISTICS_ID { get; set; }

        public QxptAccountType QXPT_TYPE { get; set; }
    }
}
