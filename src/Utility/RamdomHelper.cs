namespace NORNEZA.Utility
{
    public static class RamdomHelper
    {
        /// <summary>A random number from 0 up to, not including, max.</summary>
        public static int Next(int max)
        {
            return Random.Shared.Next(max);
        }
    }
}
