using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_BS_RISK_SUBMITServices
    {
        /// <summary>
        /// The rows of T_BS_RISK_SUBMIT, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_BS_RISK_SUBMIT> GetQueryable();
    }
}
