namespace NORNEZA.Infrastructure.Api.Controllers
{
    /// <summary>
    /// A holiday: the day it falls on.
    /// </summary>
    public class CollectionholidayItem
    {
        public DateTime? POSITION { get; set; }
    }
}
