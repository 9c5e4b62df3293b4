using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums.PF;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 应急装备需求评估: the yearly evaluation of the approved surveys.
    /// </summary>
    public class T_CM_EQUIPMENT_DEMAND_SURVEY_MASTER : EntityBase
    {
        public DateTime? START_TIME { get; set; }

        public DateTime? END_TIME { get; set; }

        public Guid? USER_ID { get; set; }

        public int YEAR { get; set; }

        public PFStandardStatus STATUS { get; set; }
    }
}
