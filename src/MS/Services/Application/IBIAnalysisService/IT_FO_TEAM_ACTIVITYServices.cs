using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FO_TEAM_ACTIVITYServices
    {
        /// <summary>
        /// The rows of T_FO_TEAM_ACTIVITY, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FO_TEAM_ACTIVITY> GetQueryable();
    }
}
