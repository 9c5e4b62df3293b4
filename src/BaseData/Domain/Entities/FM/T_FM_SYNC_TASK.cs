using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 同步任务: a scheduled task, stamped by the job that runs it.
    /// </summary>
    public class T_FM_SYNC_TASK : EntityBase
    {
        public string CODE { get; set; }

        public string SYNC_PARAM { get; set; }

        public DateTime? CURR_TASK_START_TIME { get; set; }

        public DateTime? UPDATE_SUCCES_TIME { get; set; }

        public DateTime? TASK_END_TIME { get; set; }

        public string INTERFACE_ADDRESS { get; set; }
    }
}
