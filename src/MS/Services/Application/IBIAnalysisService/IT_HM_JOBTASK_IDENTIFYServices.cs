using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_JOBTASK_IDENTIFYServices
    {
        /// <summary>
        /// The rows of T_HM_JOBTASK_IDENTIFY, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_JOBTASK_IDENTIFY> GetQueryable();
    }
}
