using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 隐患上报: a hazard report; SUBMIT_STATUS 40 is done.
    /// </summary>
    public class T_BS_RISK_SUBMIT : EntityBase
    {
        public int SUBMIT_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }

        public string COMMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid RISK_SUBMIT_ID { get; set; }
    }
}
