using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 当班工作记录人员: a member of a current-class record.
    /// </summary>
    public class T_FO_CURRENT_CLASS_RECORD_USER : EntityBase
    {
        public Guid? CURRENT_CLASS_RECORD_ID { get; set; }

        public Guid? USER_ID { get; set; }
    }
}
