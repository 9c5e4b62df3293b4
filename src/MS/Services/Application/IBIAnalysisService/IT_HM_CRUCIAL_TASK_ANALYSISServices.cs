using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_CRUCIAL_TASK_ANALYSISServices
    {
        /// <summary>
        /// The rows of T_HM_CRUCIAL_TASK_ANALYSIS, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_CRUCIAL_TASK_ANALYSIS> GetQueryable();
    }
}
