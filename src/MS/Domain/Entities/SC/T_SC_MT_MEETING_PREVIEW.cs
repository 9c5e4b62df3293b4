using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 预列席人员: a person who sits in on a meeting.
    /// </summary>
    public class T_SC_MT_MEETING_PREVIEW : EntityBase
    {
        public Guid MEETING_ID { get; set; }

        public Guid? USER_ID { get; set; }
    }
}
