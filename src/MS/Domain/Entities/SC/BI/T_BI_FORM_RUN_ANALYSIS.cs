using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// BI分析: the entity of the BI analysis controller.
    /// </summary>
    public class T_BI_FORM_RUN_ANALYSIS : EntityBase
    {
    }
}
