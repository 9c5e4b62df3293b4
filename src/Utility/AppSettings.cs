namespace NORNEZA.Utility
{
    /// <summary>
    /// The AppSettings section of src/appsettings.json.
    /// </summary>
    public class AppSettings
    {
        /// <summary>Comma-separated task states; the first is given to notices closed by the jobs.</summary>
        public string DefaultStatus { get; set; }
    }
}
