using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组填报明细: one form of a team (TYPE 1 team, 2 post, 3 activity, 4 handover) on a day,
    /// with the team's department or, where it has none, its parent's.
    /// </summary>
    public class T_FM_DEPARTMENT_COMPLETION_NEW_CACl : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public Guid? PARTENT_ID { get; set; }

        public string PARTENT_NAME { get; set; }

        public int TYPE { get; set; }

        public DateTime? DATE_ROW { get; set; }

        public DateTime? WORK_TIME { get; set; }
    }
}
