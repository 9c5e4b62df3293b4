using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 安全检查明细: one finding of a safety check in a department; CHECKRESULT 20 is a hazard.
    /// </summary>
    public class T_BS_SAFE_CHECK_DETAIL : EntityBase
    {
        public int? CHECKRESULT { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }
    }
}
