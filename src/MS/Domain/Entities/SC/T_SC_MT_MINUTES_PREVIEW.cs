/*
 * Records one sitter-in in a meeting's minutes, with the same columns as T_SC_MT_MEETING_PJOIN, so
 * both lists of people are keyed by MEETING_MINUTES_ID.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 纪要预列席记录: a sitter-in, in the minutes.
    /// </summary>
    public class T_SC_MT_MINUTES_PREVIEW : EntityBase
    {
        public Guid MEETING_MINUTES_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public SCMEETINGPERSONTYPE PERSONTYPE { get; set; }

        public bool ISRECORDRED { get; set; }
    }
}
