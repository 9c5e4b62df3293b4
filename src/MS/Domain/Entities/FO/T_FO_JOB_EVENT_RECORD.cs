/*
 * Maps a general job record whose creator is reached through Nav_CreateUser, which CREATER_ID maps
 * to T_FM_USER.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 一般作业活动记录: a record of a general job; FORM_STATUS 2 is waiting.
    /// </summary>
    public class T_FO_JOB_EVENT_RECORD : EntityBase
    {
        /// <summary>
        /// FORM_STATUS is a plain int, not an enum, so this class checks no range on it.
        /// </summary>
        public int FORM_STATUS { get; set; }

        public Guid? CREATER_ID { get; set; }

        [ForeignKey(nameof(CREATER_ID))]
        public T_FM_USER Nav_CreateUser { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }
        public int IS_OVERTIME { get; set; }

        public int PERSON_INVOLVED_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid EVENT_RECORD_ID { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public string CODE { get; set; }

        /// <summary>
        /// JOB_DATE is a string, so sorting or range filters on it compare text, not dates.
        /// </summary>
        public string JOB_DATE { get; set; }
    }
}
