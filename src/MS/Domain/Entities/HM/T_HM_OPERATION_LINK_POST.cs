using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业环节岗位: a post that works an operation link.
    /// </summary>
    public class T_HM_OPERATION_LINK_POST : EntityBase
    {
        public Guid OPERATION_LINK_ID { get; set; }

        public Guid? POST_ID { get; set; }
    }
}
