using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 关键/许可作业: a critical or licensed job of a department.
    /// </summary>
    public class T_FO_CRUCIAL_LICENSE_JOB : EntityBase
    {
        public int IS_PUBLISH { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
