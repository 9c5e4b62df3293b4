using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 隐患整改月统计: the hazards of one month (of all inspection objects, or of one) by how they were rectified.
    /// </summary>
    public class T_BI_BSCHECKTYPE_YEAR : EntityBase
    {
        public BSMineTypeEnum MineType { get; set; }

        public int YEAR { get; set; }

        public int MONTH { get; set; }

        public int INTTIMECOUNT { get; set; }

        public int OUTTIMECOUNT { get; set; }

        public int NOTFINISHCOUN { get; set; }

        public int ALLCOUNT { get; set; }

        public decimal FINISHPERCENT { get; set; }
    }
}
