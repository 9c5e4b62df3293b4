using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// A row of a tree table: it points at its parent row of the same table.
    /// </summary>
    public abstract class TreeEntityBase<T> : EntityBase where T : TreeEntityBase<T>
    {
        public Guid? PARENT_ID { get; set; }

        [ForeignKey(nameof(PARENT_ID))]
        public T Nav_Parent { get; set; }
    }
}
