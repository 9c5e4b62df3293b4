using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业步骤: a step of an operation.
    /// </summary>
    public class T_HM_OPERATION_STEP : EntityBase
    {
        public string NAME { get; set; }
    }
}
