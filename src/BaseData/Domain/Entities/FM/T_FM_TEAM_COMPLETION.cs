using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 小组目标: the year and month completion targets of a team (T_FM_TEAM TYPE 102).
    /// </summary>
    public class T_FM_TEAM_COMPLETION : EntityBase
    {
        public int TARGET_TYPE { get; set; }

        public Guid? TEAM_ID { get; set; }

        public decimal? YEAR_TARGET { get; set; }

        public decimal? MONTH_TARGET { get; set; }
    }
}
