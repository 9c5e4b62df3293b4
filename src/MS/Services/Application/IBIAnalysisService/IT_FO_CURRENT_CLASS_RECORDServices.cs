using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FO_CURRENT_CLASS_RECORDServices
    {
        /// <summary>
        /// The rows of T_FO_CURRENT_CLASS_RECORD, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FO_CURRENT_CLASS_RECORD> GetQueryable();
    }
}
