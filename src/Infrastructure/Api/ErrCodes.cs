namespace NORNEZA.Infrastructure.Api
{
    /// <summary>
    /// Codes of a failed result (JsonActionResult.ErrCode).
    /// </summary>
    public static class ErrCodes
    {
        public const int SystemError = 500;
    }
}
