using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices
    {
        /// <summary>
        /// The rows of T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE> GetQueryable();
    }
}
