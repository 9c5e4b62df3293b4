namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The answer of a job that changes rows and returns no value.
    /// </summary>
    public class ModifyResult
    {
        public bool IsSuccessful { get; set; }

        public static ModifyResult Success()
        {
            return new ModifyResult { IsSuccessful = true };
        }
    }
}
