using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 表单: a form of the system, by its code, and the table its records are kept in.
    /// </summary>
    public class T_PF_FORM : EntityBase
    {
        public string CODE { get; set; }

        public string TABLE_NAME { get; set; }
    }
}
