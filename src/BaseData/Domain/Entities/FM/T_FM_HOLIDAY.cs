/*
 * Working weekdays plus dated holiday ranges of a calendar.
 */
using NORNEZA.Infrastructure.Core;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 假期: the working weekdays and the holiday ranges of a calendar.
    /// </summary>
    public class T_FM_HOLIDAY : EntityBase
    {
        /// <summary>
        /// One flag per weekday, MON through SUN; a new row has all seven false.
        /// </summary>
        public bool MON { get; set; }

        public bool TUES { get; set; }

        public bool WED { get; set; }

        public bool THUR { get; set; }

        public bool FRI { get; set; }

        public bool SAT { get; set; }

        public bool SUN { get; set; }

        /// <summary>
        /// Detail rows joined by their HOLIDAY_ID.
        /// </summary>
        [ForeignKey(nameof(T_FM_HOLIDAY_DETAIL.HOLIDAY_ID))]
        public ICollection<T_FM_HOLIDAY_DETAIL> Nav_HolidayDetails { get; set; }
    }
}
