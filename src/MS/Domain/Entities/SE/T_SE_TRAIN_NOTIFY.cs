using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SE
{
    /// <summary>
    /// 培训通知: the notice of a training of a plan detail; STATUS is the PFStandardStatus.
    /// </summary>
    public class T_SE_TRAIN_NOTIFY : EntityBase
    {
        public Guid? TRAIN_PLAN_DETAIL_ID { get; set; }

        public int STATUS { get; set; }
    }
}
