/*
 * Work-ticket counts; a month row uses MONTH and the date range, a team ranking row uses TEAM_ID
 * and NUM.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 作业票完成情况: the work-ticket counts of a department per month, or of a team ranked by NUM.
    /// </summary>
    public class T_FM_WORK_TICKET_COMPLETION : EntityBase
    {
        /// <summary>
        /// MONTH and its text form MONTHStr are set separately; nothing here keeps them in step.
        /// </summary>
        public DateTime MONTH { get; set; }

        public string MONTHStr { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public Guid? SHOP_DEPARTMENT_ID { get; set; }

        public string SHOP_DEPARTMENT_NAME { get; set; }

        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        /// <summary>
        /// Rank order of a team row.
        /// </summary>
        public int NUM { get; set; }

        public int TOTAL_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }

        public int WAITTING_COUNT { get; set; }

        public int ONTIME_COUNT { get; set; }

        /// <summary>
        /// Late finishes, separate from ONTIME_COUNT, both counting within FINISH_COUNT's scope as
        /// set by whoever fills the row.
        /// </summary>
        public int OVER_FINISH_COUNT { get; set; }
    }
}
