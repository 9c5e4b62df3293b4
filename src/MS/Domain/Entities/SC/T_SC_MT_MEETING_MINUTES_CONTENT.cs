using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 纪要内容: an agenda item (T_SC_MT_CONTENT) in the minutes.
    /// </summary>
    public class T_SC_MT_MEETING_MINUTES_CONTENT : EntityBase
    {
        public Guid MEETING_MINUTES_ID { get; set; }

        public Guid CONTENT_ID { get; set; }
    }
}
