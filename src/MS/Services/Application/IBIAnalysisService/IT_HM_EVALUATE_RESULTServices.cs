using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_EVALUATE_RESULTServices
    {
        /// <summary>
        /// The rows of T_HM_EVALUATE_RESULT, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_EVALUATE_RESULT> GetQueryable();
    }
}
