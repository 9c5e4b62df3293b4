/*
 * One team's shift on one day, tied to the department calendar configuration it came from; the
 * people working it hang below as detail rows.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 人员排班: the shift a team works on one day.
    /// </summary>
    public class T_FM_DEPARTMENT_SCHEDULING : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        /// <summary>
        /// A non-nullable key, so every scheduling row must belong to a calendar configuration,
        /// unlike the optional department, shift and team.
        /// </summary>
        public Guid DEPARTMENT_CALENDAR_CONFIG_ID { get; set; }

        public DateTime DATE_TIME { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public Guid? CLASS_ID { get; set; }

        public Guid? TEAM_ID { get; set; }

        public int NUM { get; set; }

        /// <summary>
        /// Compared against the enable enums, 0 means enabled.
        /// </summary>
        public int ENABLE_STATUS { get; set; }

        public bool RUN_STATUS { get; set; }

        public bool SHIFT_CLASS_RUN_STATUS { get; set; }

        [ForeignKey(nameof(TEAM_ID))]
        public T_FM_TEAM Nav_Team { get; set; }

        [ForeignKey(nameof(CLASS_ID))]
        public T_FM_CLASS Nav_Class { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_DepartMent { get; set; }

        [ForeignKey(nameof(DEPARTMENT_CALENDAR_CONFIG_ID))]
        public T_FM_DEPARTMENT_CALENDAR_CONFIG Nav_DepartmentCalendarConfig { get; set; }

        /// <summary>
        /// Maps the one-to-many by each detail's DEPARTMENT_SCHEDULING_ID; null on a new object
        /// until set or loaded.
        /// </summary>
        [ForeignKey(nameof(T_FM_DEPARTMENT_SCHEDULING_DETAIL.DEPARTMENT_SCHEDULING_ID))]
        public ICollection<T_FM_DEPARTMENT_SCHEDULING_DETAIL> Nav_DepartmentSchedulingDetail { get; set; }
    }
}
