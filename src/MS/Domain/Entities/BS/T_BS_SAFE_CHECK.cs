using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 安全检查: a safety check, planned (STATUSPLAN) then carried out (STATUCHECK); 20 is done.
    /// </summary>
    public class T_BS_SAFE_CHECK : EntityBase
    {
        public int STATUSPLAN { get; set; }

        public int STATUCHECK { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
