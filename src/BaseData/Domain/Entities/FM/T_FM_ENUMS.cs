using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 枚举: one value of a named list kept in the database (CODE names the list).
    /// </summary>
    public class T_FM_ENUMS : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public int VALUE { get; set; }

        public int NUM { get; set; }
    }
}
