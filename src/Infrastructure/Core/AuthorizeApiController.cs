namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Base of the controllers that a signed-in caller uses. Sign-in is not part of this program,
    /// so it adds no check.
    /// </summary>
    public abstract class AuthorizeApiController<T> : NORNEZAApiController<T> where T : EntityBase
    {
        protected AuthorizeApiController()
        {
        }

        /// <summary>
        /// For a controller that hands on its own service: the base reads and writes on the
        /// request's MigrationContext, so it keeps nothing of it.
        /// </summary>
        protected AuthorizeApiController(object service)
        {
        }
    }
}
