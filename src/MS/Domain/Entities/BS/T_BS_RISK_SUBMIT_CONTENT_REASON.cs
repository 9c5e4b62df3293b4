using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 隐患原因关联: a reason given for a reported hazard.
    /// </summary>
    public class T_BS_RISK_SUBMIT_CONTENT_REASON : EntityBase
    {
        public Guid? RISK_SUBMIT_CONTENT_ID { get; set; }

        public Guid? RISK_REASON_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_CONTENT_ID))]
        public T_BS_RISK_SUBMIT_CONTENT Nav_RiskSubmitContent { get; set; }
    }
}
