namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Base of the controllers that a signed-in caller uses. Sign-in is not part of this program,
    /// so it adds no check.
    /// </summary>
    public abstract class AuthorizeApiController<T> : NORNEZAApiController<T> where T : EntityBase
    {
    }
}
