using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 危害辨识培训教育措施: links a hazard to a measure of the dictionary.
    /// </summary>
    public class T_HM_EVALUATE_HAZARD_EDUCATION_MEASURES : EntityBase
    {
        public Guid? EVALUATE_HAZARD_ID { get; set; }

        public Guid? EDUCATION_MEASURES_ID { get; set; }
    }
}
