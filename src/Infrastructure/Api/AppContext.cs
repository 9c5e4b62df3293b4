namespace NORNEZA.Infrastructure.Api
{
    /// <summary>
    /// The caller of the current request. Sign-in is not part of this program, so the session
    /// names no organisation and no user.
    /// </summary>
    public static class AppContext
    {
        public static AppSession CurrentSession => new AppSession();
    }
}
