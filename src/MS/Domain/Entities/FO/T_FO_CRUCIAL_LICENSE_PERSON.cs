using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 关键作业人员: a worker of a crucial-licence job.
    /// </summary>
    public class T_FO_CRUCIAL_LICENSE_PERSON : EntityBase
    {
        public Guid? CRUCIAL_LICENSE_JOB_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public Guid? CREATER_ID { get; set; }
    }
}
