namespace NORNEZA.PP.DtoModels.IndexParamModel
{
    /// <summary>
    /// The date range a screen shows.
    /// </summary>
    public class DateRangeIndexModel
    {
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
