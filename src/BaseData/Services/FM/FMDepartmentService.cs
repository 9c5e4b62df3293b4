/*
 * Finds every descendant of a set of departments within one organisation.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Migrations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BaseData.Services.FM
{
    public class FMDepartmentService : IFMDepartmentService
    {
        private readonly MigrationContext context;

        public FMDepartmentService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Walks the organisation's department tree down from the parents, level by level.
        /// </summary>
        public void GetDepartmentIds(Guid orgId, List<Guid> parentIds, ref List<Guid> departmentIds)
        {
            // All non-root departments are loaded once as ID and parent pairs, and the tree is
            // then walked in memory.
            var departments = context.Set<T_FM_DEPARTMENT>().AsNoTracking()
                .Where(t => t.ORG_ID == orgId && !t.IS_DELETED && t.PARENT_ID != null)
                .Select(t => new { t.ID, t.PARENT_ID }).ToList();
            // This is the same list object as departmentIds, so each level added below is at once
            // excluded from later levels. An ID already in the list is never added twice, and the
            // walk ends even if parent links loop.
            var found = departmentIds;
            var level = parentIds;
            while (level.Any())
            {
                // For example, with parents [A], where A has children B and C and B has child D:
                // the first pass adds B and C, the second adds D, and the third finds none and
                // stops. The starting parents are not added themselves.
                level = departments.Where(t => level.Contains(t.PARENT_ID.Value) && !found.Contains(t.ID)).Select(t => t.ID).ToList();
                departmentIds.AddRange(level);
            }
        }
    }
}
