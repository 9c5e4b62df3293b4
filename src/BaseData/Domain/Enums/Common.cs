namespace NORNEZA.BaseData.Domain.Enums
{
    public static class Common
    {
        /// <summary>
        /// 运行方式 of a meeting plan: on its schedule, or at once by hand.
        /// </summary>
        public enum RUN_TYPE
        {
            TimeRun = 0,
            HanldRun = 1,
        }
    }
}
