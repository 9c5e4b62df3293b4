using System;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Columns every table shares. The ID is made at construction, so callers can read the ID of a
    /// row they have just built.
    /// </summary>
    public abstract class EntityBase
    {
        protected EntityBase()
        {
            ID = Guid.NewGuid();
        }

        public Guid ID { get; set; }

        public Guid? ORG_ID { get; set; }

        public bool IS_DELETED { get; set; }

        public DateTime? CREATE_TIME { get; set; }

        public DateTime? MODIFY_TIME { get; set; }

        /// <summary>The IS_DELETED of a row that is not deleted.</summary>
        public const bool DELETED_NORMAL_NORMAL = false;

        /// <summary>IS_DELETED under the name the target pages use.</summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool DELETED { get => IS_DELETED; set => IS_DELETED = value; }

        public Guid? CREATER_ID { get; set; }
    }
}
