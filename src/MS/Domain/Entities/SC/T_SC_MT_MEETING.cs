using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议: a meeting, from a plan, a request or by hand.
    /// </summary>
    public class T_SC_MT_MEETING : EntityBase
    {
        public string NAME { get; set; }

        public string CODE { get; set; }

        public SCMEETINGTYPE MEETINGTYPE { get; set; }

        public CREACTTYPEEnum? CREACTTYPE { get; set; }

        public PFStandardStatus STATUS { get; set; }

        public DateTime? BEGIN_TIME { get; set; }

        public bool ISBEGIN { get; set; }

        public bool ISCANCEL { get; set; }

        public bool ISEND { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public int LEVELVALUE { get; set; }

        public decimal PERSCORE { get; set; }

        public Guid? USER_ID_ORIGINATOR { get; set; }

        public Guid? USER_ID_RECORDER { get; set; }

        /// <summary>The plan the meeting belongs to, as the meeting end and begin jobs read it.</summary>
        public Guid PLAN_SET_ID { get; set; }

        /// <summary>The plan the meeting was made from, as the plan run writes it.</summary>
        public Guid? PLANSET_ID { get; set; }

        public int? TYPE { get; set; }

        public bool IS_REAL_ATTEND { get; set; }

        public bool IS_YXKQ { get; set; }

        public string UNATTEND_REASON { get; set; }

        [ForeignKey(nameof(T_SC_MT_MEETING_CONTENT.MEETING_ID))]
        public ICollection<T_SC_MT_MEETING_CONTENT> Nav_ListMeetingContent { get; set; }
    }
}
