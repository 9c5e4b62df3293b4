using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 危害辨识管理措施: links a hazard to a measure of the dictionary.
    /// </summary>
    public class T_HM_EVALUATE_HAZARD_MANAGEMENT_MEASURES : EntityBase
    {
        public Guid? EVALUATE_HAZARD_ID { get; set; }

        public Guid? MANAGEMENT_MEASURES_ID { get; set; }
    }
}
