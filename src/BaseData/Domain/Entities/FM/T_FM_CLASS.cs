/*
 * A shift whose working periods are its T_FM_CLASS_DETAIL rows.
 */
using NORNEZA.Infrastructure.Core;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班次: a shift.
    /// </summary>
    public class T_FM_CLASS : EntityBase
    {
        /// <summary>
        /// Maps the one-to-many by each detail's CLASS_ID; null on a new object until set or
        /// loaded.
        /// </summary>
        [ForeignKey(nameof(T_FM_CLASS_DETAIL.CLASS_ID))]
        public ICollection<T_FM_CLASS_DETAIL> Nav_ClassDetail { get; set; }
    }
}
