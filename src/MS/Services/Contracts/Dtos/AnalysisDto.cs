namespace NORNEZA.MS.Services.Contracts.Dtos
{
    /// <summary>
    /// One form-run analysis of the year statistics table.
    /// </summary>
    public class AnalysisDto
    {
        public Guid? SendOrgID { get; set; }

        public DateTime? AnalyzeDate { get; set; }

        public string ModuleName { get; set; }

        public string FormName { get; set; }

        public int TotalQty { get; set; }

        public int FinishQty { get; set; }

        public string FinishRate { get; set; }
    }
}
