using NORNEZA.BaseData.Domain.Entities.FM;
using System;
using System.Collections.Generic;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    public interface IFMUserService
    {
        /// <summary>An enabled user holding the approval role, or null with the reason in msg.</summary>
        T_FM_USER GetRoleUser(ref string msg, string roleName, Guid? departmentId = null, int? departmentType = null);

        /// <summary>The users of the department who hold the post.</summary>
        List<T_FM_USER> GetDepPostUser(ref string msg, Guid departmentId, Guid postId, bool isOnJob = true);
    }
}
