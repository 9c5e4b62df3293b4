using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 检查类型: a kind of safety check.
    /// </summary>
    public class T_BS_CHECK_TYPE : EntityBase
    {
        public string NAME { get; set; }

        public int ENABLE_STATUS { get; set; }
        public int NUM { get; set; }
    }
}
