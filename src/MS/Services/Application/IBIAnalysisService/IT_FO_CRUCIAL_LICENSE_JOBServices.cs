using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FO_CRUCIAL_LICENSE_JOBServices
    {
        /// <summary>
        /// The rows of T_FO_CRUCIAL_LICENSE_JOB, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FO_CRUCIAL_LICENSE_JOB> GetQueryable();
    }
}
