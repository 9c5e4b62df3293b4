using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    public interface IT_HM_RangePlanServices
    {
        /// <summary>
        /// The range plans of these plan places.
        /// </summary>
        IEnumerable<T_HM_RangePlan> GetT_HM_RangePlansByPlanRangePlaceID(IEnumerable<Guid> planRangePlaceIDs);

        /// <summary>
        /// The range plans of one plan place.
        /// </summary>
        IEnumerable<T_HM_RangePlan> GetT_HM_RangePlansByPlanRangePlaceID(Guid planRangePlaceID);
    }
}
