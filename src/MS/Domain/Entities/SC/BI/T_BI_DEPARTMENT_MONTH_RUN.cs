using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// 部门月度运行: the finish rates of one department in one month.
    /// </summary>
    public class T_BI_DEPARTMENT_MONTH_RUN : EntityBase
    {
        public Guid DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public DateTime MONTH { get; set; }

        public string MONTHStr { get; set; }

        public string FINISH_RATE { get; set; }

        public string NORMAL_FINISH_RATE { get; set; }
    }
}
