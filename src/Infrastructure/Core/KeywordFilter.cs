namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job.
    /// </summary>
    public class KeywordFilter : BaseFilter
    {
        public KeywordFilter() { }

        public KeywordFilter(string keyword)
        {
            Keyword = keyword;
        }

        public KeywordFilter(Guid? orgId) : base(orgId) { }

        /// <summary>Whether the text holds the keyword, in any case; every text matches no keyword.</summary>
        public bool Verify(string text)
        {
            return string.IsNullOrEmpty(Keyword) || (text ?? "").Contains(Keyword, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The batch (of meeting plans) a job works on.</summary>
        public Guid? PKID { get; set; }

        /// <summary>A meeting plan posted to be set up, with its departments (List1) and task times (List2).</summary>
        public NORNEZA.MS.Domain.Entities.SC.T_SC_MT_PLAN_SET T_SC_MT_PLAN_SET { get; set; }

        public List<NORNEZA.MS.Domain.Entities.SC.T_SC_MT_PLAN_SET_DEPARTMENT> List1 { get; set; }

        public List<NORNEZA.BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK_TIME_SET> List2 { get; set; }

        public Guid? LoginUserID { get; set; }
    }
}
