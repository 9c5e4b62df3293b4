using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 组织: a department; departments form a tree.
    /// </summary>
    public class T_FM_DEPARTMENT : TreeEntityBase<T_FM_DEPARTMENT>
    {
        public string NAME { get; set; }

        public int DEPARTMENT_TYPE { get; set; }

        /// <summary>The production unit of a mine (FMProductionUnit).</summary>
        public int? MineType { get; set; }

        public int ENABLE_STATUS { get; set; }

        public int NUM { get; set; }

        /// <summary>The IDs of the department's ancestors and its own.</summary>
        public string PATH { get; set; }

        /// <summary>The name under the column name of the completion pages.</summary>
        [NotMapped]
        public string DEPARTMENT_NAME { get => NAME; set => NAME = value; }
        /// <summary>The head of the department.</summary>
        public Guid? USER_ID { get; set; }

        public int DEPARTMENT_STATUS { get; set; }
    }
}
