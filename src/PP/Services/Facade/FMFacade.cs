using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.PP.Services.Facade
{
    /// <summary>
    /// Reads the FM screen's tables, each on a database context of its own over the "default"
    /// connection string.
    /// </summary>
    public static class FMFacade
    {
        public static EntityFacade<T_FO_CURRENT_CLASS_RECORD> CurrentClassRecordFacade => new();

        public static EntityFacade<T_FO_CHANGE_SHIFT_RECORD> ChangeShiftRecordFacade => new();

        public static EntityFacade<T_FO_TEAM_ACTIVITY> TeamActivityFacade => new();

        public static EntityFacade<T_FO_PRE_SHIFT_MEETING_RECORD> PreShiftMeetingRecordFacade => new();

        public static EntityFacade<T_FM_BASE_CONFIG> BaseConfigFacade => new();
    }
}
