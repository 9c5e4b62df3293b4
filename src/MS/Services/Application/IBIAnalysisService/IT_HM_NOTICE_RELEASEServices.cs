using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_NOTICE_RELEASEServices
    {
        /// <summary>
        /// The rows of T_HM_NOTICE_RELEASE, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_NOTICE_RELEASE> GetQueryable();
    }
}
