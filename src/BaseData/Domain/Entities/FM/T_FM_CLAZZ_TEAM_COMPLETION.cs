using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组目标: the year and month completion targets of a class team (T_FM_TEAM TYPE 101).
    /// </summary>
    public class T_FM_CLAZZ_TEAM_COMPLETION : EntityBase
    {
        public int TARGET_TYPE { get; set; }

        public Guid? CLASS_TEAM_ID { get; set; }

        public decimal? YEAR_TARGET { get; set; }

        public decimal? MONTH_TARGET { get; set; }
    }
}
