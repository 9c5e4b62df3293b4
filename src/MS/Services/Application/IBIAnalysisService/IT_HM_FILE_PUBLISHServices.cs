using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_FILE_PUBLISHServices
    {
        /// <summary>
        /// The rows of T_HM_FILE_PUBLISH, to be filtered further by the caller.
        /// </summary>
        IQueryable<T_HM_FILE_PUBLISH> GetQueryable();
    }
}
