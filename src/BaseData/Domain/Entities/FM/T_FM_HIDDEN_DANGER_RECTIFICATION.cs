using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 隐患整改情况: the hidden-danger rectification counts of a department (TEAM_*), ranked by NUM.
    /// </summary>
    public class T_FM_HIDDEN_DANGER_RECTIFICATION : EntityBase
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
