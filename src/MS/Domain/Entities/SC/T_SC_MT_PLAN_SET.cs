using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议计划: when meetings of one kind are to be held, for which departments and roles.
    /// </summary>
    public class T_SC_MT_PLAN_SET : EntityBase
    {
        /// <summary>The batch the plan was set up in.</summary>
        public Guid? BATCH_ID { get; set; }

        public int ENABLE_STATUS { get; set; }

        public SCMEETINGTYPE MEETINGTYPE { get; set; }

        public CREACTTYPEEnum? CREACTTYPE { get; set; }

        /// <summary>The time of day the plan runs at.</summary>
        public DateTime? RUNSETTIME { get; set; }

        public BSPLANCHECKFREQUENCYEnum PLANCHECKFREQUENCY { get; set; }

        /// <summary>Yearly plans: the days they run on, "MM-dd" or "MM/dd", comma-separated.</summary>
        public string RUNDATA { get; set; }

        /// <summary>Weekly plans: the day of the week (0 is Sunday).</summary>
        public int? WEEKDATA { get; set; }

        /// <summary>Monthly and quarterly plans: the day of the month.</summary>
        public int? DATA { get; set; }

        /// <summary>The role whose users hold the meetings.</summary>
        public Guid? APPROVE_ROLE_ID { get; set; }

        public Guid? CONTENTNAME_ID { get; set; }

        /// <summary>How the plan runs: the StaticClass.EnumDicRUN_TYPE entry of its RUN_TYPE.</summary>
        public string CRMPLAN_RUN_TYPE { get; set; }

        [ForeignKey(nameof(CONTENTNAME_ID))]
        public T_SC_MT_CONTENT_NAME Nav_ContentName { get; set; }
    }
}
