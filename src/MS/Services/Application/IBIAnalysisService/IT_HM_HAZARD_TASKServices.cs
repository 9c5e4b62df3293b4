using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_HAZARD_TASKServices
    {
        /// <summary>
        /// The rows of T_HM_HAZARD_TASK, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_HAZARD_TASK> GetQueryable();
    }
}
