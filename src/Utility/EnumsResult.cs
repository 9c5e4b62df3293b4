namespace NORNEZA.Utility
{
    /// <summary>
    /// One entry of a named enum list of the settings.
    /// </summary>
    public class EnumsResult
    {
        public int ID { get; set; }

        public string NAME { get; set; }
    }
}
