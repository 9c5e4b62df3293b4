using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// A team of a department calendar configuration; teams of one NUM form one team group.
    /// </summary>
    public class T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM : EntityBase
    {
        public Guid DEPARTMENT_CALENDAR_CONFIG_ID { get; set; }

        public Guid TEAM_ID { get; set; }

        public int NUM { get; set; }
    }
}
