namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job.
    /// </summary>
    public class KeywordFilter : BaseFilter
    {
        /// <summary>The batch (of meeting plans) a job works on.</summary>
        public Guid? PKID { get; set; }

        /// <summary>A meeting plan posted to be set up, with its departments (List1) and task times (List2).</summary>
        public NORNEZA.MS.Domain.Entities.SC.T_SC_MT_PLAN_SET T_SC_MT_PLAN_SET { get; set; }

        public List<NORNEZA.MS.Domain.Entities.SC.T_SC_MT_PLAN_SET_DEPARTMENT> List1 { get; set; }

        public List<NORNEZA.BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK_TIME_SET> List2 { get; set; }

        public Guid? LoginUserID { get; set; }
    }
}
