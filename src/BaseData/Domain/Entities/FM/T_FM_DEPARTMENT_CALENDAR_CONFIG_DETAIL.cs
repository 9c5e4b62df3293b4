using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// A shift of a department calendar configuration, in the order of NUM.
    /// </summary>
    public class T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL : EntityBase
    {
        public Guid DEPARTMENT_CALENDAR_CONFIG_ID { get; set; }

        public Guid CLASS_ID { get; set; }

        public int NUM { get; set; }
    }
}
