using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// BI copy of a job event, by its billing time.
    /// </summary>
    public class T_BI_JOB_EVENT : EntityBase
    {
        public DateTime? BILLING_TIME { get; set; }
    }
}
