using NORNEZA.Infrastructure.Core;
using static NORNEZA.BaseData.Domain.Enums.BASEnum;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议请求: a request from another process to hold a meeting.
    /// </summary>
    public class T_SC_MT_MEETING_BEGIN : EntityBase
    {
        public SOURCETYPE SOURCETYPE { get; set; }

        /// <summary>The user who made the request.</summary>
        public Guid USER_ID { get; set; }

        public bool ISBEGIN { get; set; }

        /// <summary>The request is dropped once this time has passed.</summary>
        public DateTime? END_IGNORE { get; set; }

        public int RUN_COUNT { get; set; }

        public Guid? MEETING_ID { get; set; }
    }
}
