using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 人员排班: the shift a team works on one day.
    /// </summary>
    public class T_FM_DEPARTMENT_SCHEDULING : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public Guid DEPARTMENT_CALENDAR_CONFIG_ID { get; set; }

        public DateTime DATE_TIME { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public Guid? CLASS_ID { get; set; }

        public Guid? TEAM_ID { get; set; }

        public int NUM { get; set; }

        public int ENABLE_STATUS { get; set; }
    }
}
