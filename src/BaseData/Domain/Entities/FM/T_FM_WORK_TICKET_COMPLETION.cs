using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 作业票完成情况: the work-ticket task counts of a department (TEAM_*), ranked by NUM.
    /// </summary>
    public class T_FM_WORK_TICKET_COMPLETION : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public int NUM { get; set; }

        public int TOTAL_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }

        public int OVER_FINISH_COUNT { get; set; }

        public int WAITTING_COUNT { get; set; }
    }
}
