using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 同步日志明细: what one call of a job wrote, tied to its sync log.
    /// </summary>
    public class T_FM_SYNC_LOG_DETAIL : EntityBase
    {
        public Guid? SYNC_LOG_ID { get; set; }

        public string TRACEIDENTIFIER { get; set; }

        public int DATA_COUNT { get; set; }

        public string SYNC_PARAM { get; set; }

        public int? SYNC_TYPE { get; set; }

        public Guid? TASK_ID { get; set; }
    }
}
