namespace NORNEZA.BaseData.Domain.Enums
{
    public static class BASEnum
    {
        /// <summary>
        /// 来源 of a meeting request (T_SC_MT_MEETING_BEGIN.SOURCETYPE).
        /// </summary>
        public enum SOURCETYPE
        {
            事故调查小组成立会 = 1,
            变化管理 = 2,
            安全生产方针 = 3,
        }
    }
}
