using System;
using System.Collections.Generic;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    public interface IFMDepartmentService
    {
        /// <summary>Adds the IDs of every department below the parents to departmentIds.</summary>
        void GetDepartmentIds(Guid orgId, List<Guid> parentIds, ref List<Guid> departmentIds);
    }
}
