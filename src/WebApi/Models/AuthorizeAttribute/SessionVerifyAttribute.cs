namespace NORNEZA.WebApi.Models.AuthorizeAttribute
{
    /// <summary>
    /// Marks whether an action needs a signed-in session. Sign-in is not part of this program, so
    /// nothing checks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SessionVerifyAttribute : Attribute
    {
        public SessionVerifyAttribute(bool verify = true)
        {
            Verify = verify;
        }

        public bool Verify { get; }
    }
}
