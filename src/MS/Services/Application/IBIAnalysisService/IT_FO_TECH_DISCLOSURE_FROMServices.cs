using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FO_TECH_DISCLOSURE_FROMServices
    {
        /// <summary>
        /// The rows of T_FO_TECH_DISCLOSURE_FROM, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FO_TECH_DISCLOSURE_FROM> GetQueryable();
    }
}
