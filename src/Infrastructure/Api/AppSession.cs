using System;

namespace NORNEZA.Infrastructure.Api
{
    /// <summary>
    /// The organisation and user of a signed-in caller.
    /// </summary>
    public class AppSession
    {
        public Guid? OrgId { get; set; }

        public Guid? UserID { get; set; }
    }
}
