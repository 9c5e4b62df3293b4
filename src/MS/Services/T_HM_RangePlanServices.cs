/*
 * Reads range plans by plan place ID from the shared MigrationContext and returns them as loaded
 * lists.
 */
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Services.Application.IBIAnalysisService;

namespace NORNEZA.MS.Services
{
    public class T_HM_RangePlanServices : IT_HM_RangePlanServices
    {
        private readonly MigrationContext context;

        public T_HM_RangePlanServices(MigrationContext context)
        {
            this.context = context;
        }

        public IEnumerable<T_HM_RangePlan> GetT_HM_RangePlansByPlanRangePlaceID(IEnumerable<Guid> planRangePlaceIDs)
        {
            // The IDs are copied to a list first, so the sequence is enumerated only once and
            // Contains can be translated to a SQL IN list; an empty list gives an empty result.
            var ids = planRangePlaceIDs.ToList();
            return context.Set<T_HM_RangePlan>().Where(t => ids.Contains(t.PlanRangePlaceID)).ToList();
        }

        public IEnumerable<T_HM_RangePlan> GetT_HM_RangePlansByPlanRangePlaceID(Guid planRangePlaceID)
        {
            return context.Set<T_HM_RangePlan>().Where(t => t.PlanRangePlaceID == planRangePlaceID).ToList();
        }
    }
}
