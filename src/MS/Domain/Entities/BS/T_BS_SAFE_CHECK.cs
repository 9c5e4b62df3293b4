using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 安全检查
    /// </summary>
    public class T_BS_SAFE_CHECK : EntityBase
    {
        public string SUBMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid SAFE_CHECK_ID { get; set; }
    }
}
