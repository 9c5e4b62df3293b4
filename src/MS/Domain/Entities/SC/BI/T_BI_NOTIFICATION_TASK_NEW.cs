using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// 通知任务副本
    /// </summary>
    public class T_BI_NOTIFICATION_TASK_NEW : EntityBase
    {
        public string NOTICE_TYPE { get; set; }

        public DateTime? INIT_DATE { get; set; }
    }
}
