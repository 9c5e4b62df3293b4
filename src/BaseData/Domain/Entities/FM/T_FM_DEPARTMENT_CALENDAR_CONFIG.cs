/*
 * A stored row whose two child collections point back to it through their own
 * DEPARTMENT_CALENDAR_CONFIG_ID keys, and whose calendar is reached through CALENDAR_ID.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 部门日历配置: a department's shift rotation (shifts, team groups, calendar).
    /// </summary>
    public class T_FM_DEPARTMENT_CALENDAR_CONFIG : EntityBase
    {
        public int ENABLE_STATUS { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? CALENDAR_ID { get; set; }

        /// <summary>The first day not yet scheduled.</summary>
        public DateTime CURR_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        /// <summary>Days a team group keeps one shift.</summary>
        public int CYCLE { get; set; }

        /// <summary>
        /// CALENDAR_ID is nullable, so a configuration can exist without a calendar, and
        /// Nav_Calendar then stays null.
        /// </summary>
        [ForeignKey(nameof(CALENDAR_ID))]
        public T_FM_CALENDAR Nav_Calendar { get; set; }

        /// <summary>
        /// On a collection, ForeignKey names the key on the child entity. The detail's key is a
        /// non-nullable Guid, so every shift row belongs to exactly one configuration.
        /// </summary>
        [ForeignKey(nameof(T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL.DEPARTMENT_CALENDAR_CONFIG_ID))]
        public ICollection<T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL> Nav_DepartmentCalendarConfigDetail { get; set; }

        /// <summary>
        /// Same link for the teams; rows that share a NUM are read together as one team group.
        /// </summary>
        [ForeignKey(nameof(T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM.DEPARTMENT_CALENDAR_CONFIG_ID))]
        public ICollection<T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM> Nav_DepartmentCalendarConfigTeam { get; set; }

        public bool IS_HANDOVER { get; set; }
    }
}
