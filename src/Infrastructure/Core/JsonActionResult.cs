namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The answer of a job: its value on success, the error message on failure.
    /// </summary>
    public class JsonActionResult<T>
    {
        public bool IsSuccessful { get; set; }

        public T Data { get; set; }

        public string ErrorMessage { get; set; }

        public int ErrCode { get; set; }
    }
}
