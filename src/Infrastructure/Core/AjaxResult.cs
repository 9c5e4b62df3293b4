namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The answer of a screen's data request: its data on success, the error message on failure.
    /// </summary>
    public class AjaxResult
    {
        public bool IsSuccessful { get; set; }

        public object Data { get; set; }

        public string ErrorMessage { get; set; }
    }
}
