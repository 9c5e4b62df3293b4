using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FO_JOB_EVENT_RECORDServices
    {
        /// <summary>
        /// The rows of T_FO_JOB_EVENT_RECORD, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FO_JOB_EVENT_RECORD> GetQueryable();
    }
}
