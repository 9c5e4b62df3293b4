using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// A holiday range, both ends included; WORK tells whether it is worked.
    /// </summary>
    public class T_FM_HOLIDAY_DETAIL : EntityBase
    {
        public Guid HOLIDAY_ID { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public bool WORK { get; set; }
    }
}
