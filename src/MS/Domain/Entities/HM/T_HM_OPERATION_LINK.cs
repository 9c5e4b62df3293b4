using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业环节: a link of an operation step, in a production unit (MineType, a FMProductionUnit number).
    /// </summary>
    public class T_HM_OPERATION_LINK : EntityBase
    {
        public Guid? OPERATION_STEP_ID { get; set; }

        public int? MineType { get; set; }
    }
}
