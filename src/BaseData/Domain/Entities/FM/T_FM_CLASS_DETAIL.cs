using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// A working period of a shift; only its clock times count.
    /// </summary>
    public class T_FM_CLASS_DETAIL : EntityBase
    {
        public Guid CLASS_ID { get; set; }

        public DateTime STARTTIME { get; set; }

        public DateTime ENDTIME { get; set; }
    }
}
