using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_BS_SAFE_CHECKServices
    {
        /// <summary>
        /// The rows of T_BS_SAFE_CHECK, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_BS_SAFE_CHECK> GetQueryable();
    }
}
