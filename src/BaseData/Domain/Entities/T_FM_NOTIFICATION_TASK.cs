/*
 * A to-do for one user about one source record, carrying its time window, status, SMS send time,
 * handling outcome and links back to the form and table that produced it.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 待办: a task notified to a user about a source record; NOTICE_STATUS 0 is unfinished, 2 finished late.
    /// </summary>
    public class T_FM_NOTIFICATION_TASK : EntityBase
    {
        public string NOTICE_TITLE { get; set; }

        /// <summary>
        /// Several enums name these numbers: 0 is unfinished, 1 is NoticeAlreadyDeal or
        /// STATUS_COMPLETED, 2 finished late, 3 FMNOTICESTATUS.YC.
        /// </summary>
        public int NOTICE_STATUS { get; set; }

        /// <summary>
        /// Required, so every task belongs to a user.
        /// </summary>
        public Guid USER_ID { get; set; }

        public Guid? SOURCE_DATA_ID { get; set; }

        public string SOURCE_FORMCODE { get; set; }

        /// <summary>
        /// TASK_STARTDT to TASK_ENDDT bound the task; GetTaskEndTime in the notification service
        /// can compute the end.
        /// </summary>
        public DateTime TASK_STARTDT { get; set; }

        public DateTime TASK_ENDDT { get; set; }

        /// <summary>When the SMS reminder was sent; MinValue until then.</summary>
        public DateTime SENDTIME { get; set; }


        public string TABLE_NAME { get; set; }

        public string NOTICE_CONTENT { get; set; }

        public DateTime? NOTICE_TIME { get; set; }

        public bool IS_COMMON { get; set; }

        public bool IS_EDITABLE { get; set; }

        public string LINK_URL { get; set; }

        public string NOTICE_PERSON { get; set; }

        public Guid? NOTICE_PERSON_ID { get; set; }

        /// <summary>
        /// Source IDs as one string, beside the single SOURCE_DATA_ID.
        /// </summary>
        public string SOURCE_IDS { get; set; }

        public int StatusCount { get; set; }

        public string Message { get; set; }

        public string NUMBER { get; set; }

        public int TASK_STATUS { get; set; }

        public Guid? NOTICE_ORGID { get; set; }

        public string HANDLE_RESULT { get; set; }

        public string HANDLER { get; set; }

        public Guid? HANDLER_ID { get; set; }

        public DateTime? HANDLE_TIME { get; set; }
        public string USER_NAME { get; set; }

        public int NOTICE_TYPE { get; set; }

        public Guid? CREATER_ID { get; set; }

        public string CODE { get; set; }

        public DateTime? TASK_DT { get; set; }

        public int? FORM_TYPE { get; set; }

        /// <summary>
        /// False on a new task until set.
        /// </summary>
        public bool ISCANCEL { get; set; }

        public string NOTICE_TEMPLATE_NO { get; set; }

        public int? IS_CHANGE { get; set; }

        /// <summary>
        /// Kept beside SOURCE_FORMCODE and CODE as separate strings.
        /// </summary>
        public string FORMCODE { get; set; }
    }
}
