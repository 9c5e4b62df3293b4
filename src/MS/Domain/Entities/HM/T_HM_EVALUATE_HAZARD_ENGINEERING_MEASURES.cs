using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 危害辨识工程技术措施: links a hazard to a measure of the dictionary.
    /// </summary>
    public class T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES : EntityBase
    {
        public Guid? EVALUATE_HAZARD_ID { get; set; }

        public Guid? ENGINEERING_MEASURES_ID { get; set; }
    }
}
