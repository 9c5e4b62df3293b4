using System.Collections.Generic;

namespace NORNEZA.Infrastructure.Api.Controllers
{
    /// <summary>
    /// The holidays shared by the jobs of this process, and those of them a job has picked.
    /// </summary>
    public static class CollectionholidayController
    {
        public static List<CollectionholidayItem> Collectionholiday { get; set; } = new();

        public static List<CollectionholidayItem> CollectionholidaySelect { get; set; } = new();
    }
}
