using NORNEZA.MS.Domain.Entities.SC.BI;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_BI_NOTIFICATION_TASK_NEWServices
    {
        /// <summary>
        /// The rows of T_BI_NOTIFICATION_TASK_NEW, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_BI_NOTIFICATION_TASK_NEW> GetQueryable();
    }
}
