using NORNEZA.MS.Domain.Entities.SC.BI;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_BI_FORM_RUN_ANALYSISService
    {
        /// <summary>
        /// The rows of T_BI_FORM_RUN_ANALYSIS, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_BI_FORM_RUN_ANALYSIS> GetQueryable();
    }
}
