using NORNEZA.BaseData.Domain.Entities.FM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_FM_DEPARTMENTServices
    {
        /// <summary>
        /// The rows of T_FM_DEPARTMENT, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_FM_DEPARTMENT> GetQueryable();
    }
}
