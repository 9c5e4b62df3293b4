using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 应急配置: the days the emergency jobs run on and who heads them, of an organisation.
    /// </summary>
    public class T_CM_CONFIG : EntityBase
    {
        public DateTime? URGENT_EVENT_TRIGGER_TIME { get; set; }

        public DateTime? DEMAND_SURVEY_START_TIME { get; set; }

        public DateTime? DEMAND_SURVEY_END_TIME { get; set; }

        public DateTime? DRILL_PLAN_TRIGGER_TIME { get; set; }

        public DateTime LASTRUNDATE { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? POST_ID { get; set; }
    }
}
