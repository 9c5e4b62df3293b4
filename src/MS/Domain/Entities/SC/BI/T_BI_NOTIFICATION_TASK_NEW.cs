/*
 * Stores one notification task as a flat statistics row: the task's code, title, status and times
 * sit beside the ids of its user's department, workshop and team, plus the module name.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// BI copy of a notification task, with the department, workshop and team of its user and its module; NOTICE_STATUS 0 open, 1 on time, 2 late.
    /// </summary>
    public class T_BI_NOTIFICATION_TASK_NEW : EntityBase
    {
        public Guid? TASK_ID { get; set; }

        public DateTime? CREATE_DATE { get; set; }

        public Guid? DEPT_DEPARTMENT_ID { get; set; }

        public Guid? SHOP_DEPARTMENT_ID { get; set; }

        public Guid? CLASS_DEPARTMENT_ID { get; set; }

        public string MOUDLE_NAME { get; set; }

        public int NOTICE_STATUS { get; set; }

        public string TABLE_NAME { get; set; }

        public string SOURCE_FORMCODE { get; set; }

        public Guid? SOURCE_DATA_ID { get; set; }

        public Guid? CREATER_ID { get; set; }

        public string NOTICE_TITLE { get; set; }

        /// <summary>
        /// A non-nullable Guid, so a row built without a user holds Guid.Empty, not null as
        /// CREATER_ID would.
        /// </summary>
        public Guid USER_ID { get; set; }

        public string CODE { get; set; }

        public int NOTICE_TYPE { get; set; }

        public DateTime? TASK_DT { get; set; }

        public string USER_NAME { get; set; }

        /// <summary>
        /// Unlike TASK_DT, both bounds are non-nullable, so an unset bound reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime TASK_STARTDT { get; set; }

        public DateTime TASK_ENDDT { get; set; }

        public int? FORM_TYPE { get; set; }

        public bool ISCANCEL { get; set; }

        public DateTime SENDTIME { get; set; }
    }
}
