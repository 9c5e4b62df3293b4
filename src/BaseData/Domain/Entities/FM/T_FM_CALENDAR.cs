using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 日历: a calendar and its holiday rules.
    /// </summary>
    public class T_FM_CALENDAR : EntityBase
    {
        public Guid? HOLIDAY_ID { get; set; }

        [ForeignKey(nameof(HOLIDAY_ID))]
        public T_FM_HOLIDAY Nav_Holiday { get; set; }
    }
}
