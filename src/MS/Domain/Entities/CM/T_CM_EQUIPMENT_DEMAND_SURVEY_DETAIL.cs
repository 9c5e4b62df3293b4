using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 需求调查明细: one line of a survey, gathered by the year's evaluation.
    /// </summary>
    public class T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL : EntityBase
    {
        public Guid? SURVEY_ID { get; set; }

        public Guid? SURVEY_MASTER_ID { get; set; }
    }
}
