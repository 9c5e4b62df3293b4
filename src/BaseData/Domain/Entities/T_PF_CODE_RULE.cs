using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 编码规则: the prefix and the last serial number of one code type of an organisation.
    /// </summary>
    public class T_PF_CODE_RULE : EntityBase
    {
        public int CODE_TYPE { get; set; }

        public string PREFIX { get; set; }

        public int CURRENT_SERIAL { get; set; }
    }
}
