using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// BI copy of the notification tasks of one source record, with the recipient's class,
    /// workshop and department and the module of its form.
    /// </summary>
    public class T_BI_NOTIFICATION_TASK : EntityBase
    {
        public Guid? SOURCE_DATA_ID { get; set; }

        public Guid? CREATE_USER_ID { get; set; }

        public int NOTICE_STATUS { get; set; }

        public string NOTICE_TITLE { get; set; }

        public string SOURCE_FORMCODE { get; set; }

        public DateTime? CREATE_DATE { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? CLASS_DEPARTMENT_ID { get; set; }

        public Guid? SHOP_DEPARTMENT_ID { get; set; }

        public Guid? DEPT_DEPARTMENT_ID { get; set; }

        public string MOUDLE_NAME { get; set; }
    }
}
