using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 隐患原因: a reason a hazard is reported for.
    /// </summary>
    public class T_BS_RISK_REASON : EntityBase
    {
        public string NAME { get; set; }
    }
}
