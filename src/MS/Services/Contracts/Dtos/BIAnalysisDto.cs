namespace NORNEZA.MS.Services.Contracts.Dtos
{
    /// <summary>
    /// One row of a BI report table: the record (or its form instance), its plan and plan place,
    /// the organisation that sent it and when, and for summaries the totals.
    /// </summary>
    public class BIAnalysisDto
    {
        public Guid FormInstanceID { get; set; }

        public Guid PlanID { get; set; }

        public Guid PlanRangePlaceID { get; set; }

        public Guid? SendOrgID { get; set; }

        public DateTime? AnalyzeDate { get; set; }

        public string NoticeType { get; set; }

        public string AnalyzeContent { get; set; }

        public int TotalQty { get; set; }

        public int FinishQty { get; set; }
    }
}
