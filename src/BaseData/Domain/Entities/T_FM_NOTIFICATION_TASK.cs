using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 待办: a task notified to a user about a source record; NOTICE_STATUS 0 is unfinished, 2 finished late.
    /// </summary>
    public class T_FM_NOTIFICATION_TASK : EntityBase
    {
        public string NOTICE_TITLE { get; set; }

        public int NOTICE_STATUS { get; set; }

        public Guid USER_ID { get; set; }

        public Guid? SOURCE_DATA_ID { get; set; }

        public string SOURCE_FORMCODE { get; set; }

        public DateTime TASK_STARTDT { get; set; }

        public DateTime TASK_ENDDT { get; set; }

        /// <summary>When the SMS reminder was sent; MinValue until then.</summary>
        public DateTime SENDTIME { get; set; }

        public string USER_NAME { get; set; }

        public int NOTICE_TYPE { get; set; }
    }
}
