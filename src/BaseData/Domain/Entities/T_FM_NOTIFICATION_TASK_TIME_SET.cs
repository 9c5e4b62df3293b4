using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 待办时间设置: the time settings a task's end time may be computed from.
    /// </summary>
    public class T_FM_NOTIFICATION_TASK_TIME_SET : EntityBase
    {
    }
}
