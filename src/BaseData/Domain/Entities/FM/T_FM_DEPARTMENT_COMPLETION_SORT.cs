using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组填报完成率排名: a team's finished and total counts of the four form kinds, its rate
    /// (CALC) and its rank (NUM).
    /// </summary>
    public class T_FM_DEPARTMENT_COMPLETION_SORT : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public int TEAM_FINISH_COUNT { get; set; }

        public int TEAM_TOTAL_COUNT { get; set; }

        public int POST_FINISH_COUNT { get; set; }

        public int POST_TOTAL_COUNT { get; set; }

        public int HANDOVER_FINISH_COUNT { get; set; }

        public int HANDOVER_TOTAL_COUNT { get; set; }

        public int ACTIVITY_FINISH_COUNT { get; set; }

        public int ACTIVITY_TOTAL_COUNT { get; set; }

        public double CALC { get; set; }

        public int NUM { get; set; }
    }
}
