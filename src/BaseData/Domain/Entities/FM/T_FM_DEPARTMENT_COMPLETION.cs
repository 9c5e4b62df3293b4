using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组填报完成情况: the finished and total count of one form kind (FORM_NAME) of a team.
    /// </summary>
    public class T_FM_DEPARTMENT_COMPLETION : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public string FORM_NAME { get; set; }

        public int FINISH_COUNT { get; set; }

        public int TOTAL_COUNT { get; set; }
    }
}
