/*
 * One department's counts of one job record kind for one month, with names kept beside the IDs.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 作业活动完成情况: a department's monthly counts of one job record kind (FORM_NAME).
    /// </summary>
    public class T_FM_JOB_ACTIVITY_COMPLETION : EntityBase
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

        /// <summary>
        /// Shop and team IDs are nullable, so a row may carry only the department.
        /// </summary>
        public Guid? SHOP_DEPARTMENT_ID { get; set; }

        public string SHOP_DEPARTMENT_NAME { get; set; }

        public Guid? TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public int TOTAL_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }

        public int WAITTING_COUNT { get; set; }

        public string FORM_NAME { get; set; }
    }
}
