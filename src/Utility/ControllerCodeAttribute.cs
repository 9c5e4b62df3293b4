namespace NORNEZA.Utility
{
    /// <summary>
    /// Marks an action as a job of its own code, which the scheduler may call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ControllerCodeAttribute : Attribute
    {
        public ControllerCodeAttribute(bool isJob)
        {
            IsJob = isJob;
        }

        public bool IsJob { get; }
    }
}
