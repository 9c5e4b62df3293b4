using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 纪要内容处理项: a check point (T_SC_MT_CONTENT_DEAL) of a minutes content row (CONTENT_ID).
    /// </summary>
    public class T_SC_MT_MEETING_MINUTES_CONTENT_DEAL : EntityBase
    {
        public Guid CONTENT_ID { get; set; }

        public Guid CONTENT_DEAL_ID { get; set; }

        public bool ISCHECK { get; set; }

        public decimal GETPOINT { get; set; }
    }
}
