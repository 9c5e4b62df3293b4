using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FO_PRE_SHIFT_MEETING_RECORDServices
    {
        /// <summary>
        /// The rows of T_FO_PRE_SHIFT_MEETING_RECORD, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FO_PRE_SHIFT_MEETING_RECORD> GetQueryable();
    }
}
