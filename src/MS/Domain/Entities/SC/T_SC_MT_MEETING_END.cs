using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议结束: a request to end meetings, handled by the end jobs.
    /// </summary>
    public class T_SC_MT_MEETING_END : EntityBase
    {
        public Guid MEETING_ID { get; set; }

        public Guid? PLAN_SET_ID { get; set; }

        public bool ISEND { get; set; }

        public int RUN_COUNT { get; set; }

        /// <summary>How many meetings the end covered, and how many of them had begun.</summary>
        public int? TOTAL_COUNT { get; set; }

        public int? ACT_COUNT { get; set; }
    }
}
