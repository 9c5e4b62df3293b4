using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 关键许可作业: a crucial or licensed job of an operation step; IS_PUBLISH is a PublishEnum.
    /// </summary>
    public class T_FO_CRUCIAL_LICENSE_JOB : EntityBase
    {
        public int IS_PUBLISH { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
