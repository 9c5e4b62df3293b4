using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// The active users of an organisation on one day: type 0 logged in on each of three days, type 1 on that day.
    /// </summary>
    public class T_BI_ACTIVE_USER_RECORD : EntityBase
    {
        public DateTime DATE { get; set; }

        public int COUNT { get; set; }

        public int type { get; set; }
    }
}
