using System;
using System.Collections.Generic;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// What a job is asked to work on: the organisation, its parameters, and how rows are read.
    /// </summary>
    public class BaseFilter
    {
        public BaseFilter() { }

        public BaseFilter(Guid? orgId)
        {
            OrgId = orgId;
        }

        /// <summary>Rows are scoped to this organisation where it is given.</summary>
        public Guid? OrgId { get; set; }

        public string Keyword { get; set; }

        public string Parameter1 { get; set; }

        /// <summary>Only narrows the columns read; loading whole rows gives the same result.</summary>
        public IEnumerable<string> SelectField { get; set; }

        /// <summary>Navigation paths loaded with the rows.</summary>
        public IEnumerable<string> Include { get; set; }

        public DbOrder Order { get; set; }

        public int Level { get; set; }

        public bool IsParentData { get; set; }

        public Guid? GetOrgId()
        {
            return OrgId;
        }

        /// <summary>Rows are read ordered by these fields, ascending.</summary>
        public List<DataOrder> Orders { get; set; }

        /// <summary>No data rules are part of this program: every row of the organisation is read.</summary>
        public bool IgnoreDataRule { get; set; }
    }
}
