using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_LICENSE_ANALYSISServices
    {
        /// <summary>
        /// The rows of T_HM_LICENSE_ANALYSIS, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_LICENSE_ANALYSIS> GetQueryable();
    }
}
