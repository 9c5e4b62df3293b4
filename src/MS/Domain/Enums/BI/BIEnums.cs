namespace NORNEZA.MS.Domain.Enums.BI
{
    public class BIEnums
    {
        /// <summary>
        /// The time window of a statistics row, back from its run.
        /// </summary>
        public enum FilterTimeType
        {
            WEEK = 0,
            MONTH = 1,
            THREEMONTH = 2,
            SIXMONTH = 3,
            YEAR = 4,
            ALLTIME = 5,
            PASTWEEK = 0,
            PASTMONTH = 1,
            PASTTHREEMONTH = 2,
            PASTYEAR = 4,
            ALL = 5,
        }
    }
}
