using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 危害辨识应急处置措施: links a hazard to a measure of the dictionary.
    /// </summary>
    public class T_HM_EVALUATE_HAZARD_EMERGENCY_MEASURES : EntityBase
    {
        public Guid? EVALUATE_HAZARD_ID { get; set; }

        public Guid? EMERGENCY_MEASURES_ID { get; set; }
    }
}
