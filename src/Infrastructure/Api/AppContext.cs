using Microsoft.AspNetCore.Http;

namespace NORNEZA.Infrastructure.Api
{
    /// <summary>
    /// The caller of the current request. Sign-in is not part of this program: this stand-in takes
    /// the organisation and user from the request's "OrgId" and "UserID" headers, and is empty
    /// where the request carries none.
    /// </summary>
    public static class AppContext
    {
        /// <summary>Set at start.</summary>
        public static IHttpContextAccessor HttpContextAccessor { get; set; }

        public static AppSession CurrentSession
        {
            get
            {
                var headers = HttpContextAccessor?.HttpContext?.Request.Headers;
                return new AppSession
                {
                    OrgId = Guid.TryParse(headers?["OrgId"], out Guid orgId) ? orgId : null,
                    UserID = Guid.TryParse(headers?["UserID"], out Guid userId) ? userId : null
                };
            }
        }
    }
}
