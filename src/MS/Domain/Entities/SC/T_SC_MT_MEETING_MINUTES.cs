using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议纪要: the minutes of a meeting, drafted when it begins.
    /// </summary>
    public class T_SC_MT_MEETING_MINUTES : EntityBase
    {
        public Guid MEETING_ID { get; set; }

        public SCMEETINGTYPE MEETINGTYPE { get; set; }

        public PFStandardStatus STATUS { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }
    }
}
