namespace NORNEZA.Utility
{
    /// <summary>
    /// The business log: what an action did to which business data, written to the program's
    /// standard output.
    /// </summary>
    public static class LogInfo
    {
        public static void LogBusinessInfo(string key, string businessName, string action, string data)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{businessName}] {action} {key}: {data}");
        }
    }
}
