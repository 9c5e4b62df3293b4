using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.PT
{
    /// <summary>
    /// 时间设置: a setting of a job's time; SET_TYPE 85 is the start of the completion statistics.
    /// </summary>
    public class T_PT_TIME_SET : EntityBase
    {
        public int SET_TYPE { get; set; }

        public int ENABLE_STATUS { get; set; }

        public DateTime? RUNSETTIME { get; set; }
    }
}
