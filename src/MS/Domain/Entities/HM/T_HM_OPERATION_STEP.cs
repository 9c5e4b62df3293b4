using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业步骤: a step of an operation; a special step has a step type.
    /// </summary>
    public class T_HM_OPERATION_STEP : EntityBase
    {
        public string NAME { get; set; }

        public bool IS_SPECIAL { get; set; }

        public StepTypeEnum? STEP_TYPE { get; set; }
    }
}
