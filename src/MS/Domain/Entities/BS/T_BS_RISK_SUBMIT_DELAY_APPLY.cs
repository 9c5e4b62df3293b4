using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 隐患延期申请: a request to put off a rectification.
    /// </summary>
    public class T_BS_RISK_SUBMIT_DELAY_APPLY : EntityBase
    {
        public int IS_OVERTIME { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }
    }
}
