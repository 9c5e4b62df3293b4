/*
 * One completion row that keeps names beside IDs, so it reads without further lookups; which
 * fields are filled depends on which row kind of the summary it is.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组填报完成情况: the counts of one form kind (FORM_NAME) of a team (optionally per MONTH), a department target (TARGET_TYPE 201) or a unit's post-setting status (CHART_ID).
    /// </summary>
    public class T_FM_DEPARTMENT_COMPLETION : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public Guid? SHOP_DEPARTMENT_ID { get; set; }

        public string SHOP_DEPARTMENT_NAME { get; set; }

        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public string FORM_NAME { get; set; }

        public int TOTAL_COUNT { get; set; }

        public int WAITTING_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }

        public int ONTIME_COUNT { get; set; }

        public int OVERTIME_COUNT { get; set; }

        /// <summary>
        /// MONTH and its text form MONTHStr are set separately; nothing here keeps them in step.
        /// </summary>
        public DateTime MONTH { get; set; }

        public string MONTHStr { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public int TARGET_TYPE { get; set; }

        /// <summary>
        /// Nullable, so a missing target stays distinct from a target of zero.
        /// </summary>
        public decimal? YEAR_TARGET { get; set; }

        public decimal? MONTH_TARGET { get; set; }

        public string TYPE { get; set; }

        public Guid? CHART_ID { get; set; }

        /// <summary>
        /// 0 is STD_POST_SETTING_STATUS_ENUM.UNCOMPLETED, which is also what a new row starts with.
        /// </summary>
        public int STD_POST_SETTING_STATUS { get; set; }

        /// <summary>
        /// 0 is TEAM_SETTING_STATUS_ENUM.UNCOMPLETED, the value of a new row.
        /// </summary>
        public int TEAM_SETTING_STATUS { get; set; }

        public int TEAM_SETTING_COUNT { get; set; }

        public int STD_POST_TOTAL_COUNT { get; set; }
    }
}
