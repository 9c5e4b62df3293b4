using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业许可类型: the permit type of an operation link ("无" for none).
    /// </summary>
    public class T_HM_WORK_PERMIT_TYPE : EntityBase
    {
        public string NAME { get; set; }
    }
}
