using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Migrations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BaseData.Services.FM
{
    public class FMUserService : IFMUserService
    {
        private readonly MigrationContext context;

        public FMUserService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The first enabled user whose approval role has the name, in the department or in a
        /// department of the type where one is given.
        /// </summary>
        public T_FM_USER GetRoleUser(ref string msg, string roleName, Guid? departmentId = null, int? departmentType = null)
        {
            var user = context.Set<T_FM_USER>().AsNoTracking()
                .Where(t => !t.IS_DELETED && t.ENABLE_STATUS == 0 && t.Nav_ApproveRole.NAME == roleName)
                .Where(t => departmentId == null || t.DEPARTMENT_ID == departmentId)
                .Where(t => departmentType == null || t.Nav_Department.DEPARTMENT_TYPE == departmentType)
                .FirstOrDefault();
            if (user == null)
                msg = "未找到【" + roleName + "】";
            return user;
        }

        /// <summary>
        /// The users of the department whose person holds the post; only the enabled ones where
        /// isOnJob.
        /// </summary>
        public List<T_FM_USER> GetDepPostUser(ref string msg, Guid departmentId, Guid postId, bool isOnJob = true)
        {
            var users = context.Set<T_FM_USER>().AsNoTracking()
                .Where(t => !t.IS_DELETED && t.DEPARTMENT_ID == departmentId && t.Nav_Person.POST_ID == postId)
                .Where(t => !isOnJob || t.ENABLE_STATUS == 0)
                .ToList();
            if (!users.Any())
                msg = "未找到部门岗位人员";
            return users;
        }
    }
}
