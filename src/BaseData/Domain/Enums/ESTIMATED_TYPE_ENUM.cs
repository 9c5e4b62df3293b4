namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// How the number of a standard post was set (T_FM_STANDARD_POST.TYPE).
    /// </summary>
    public enum ESTIMATED_TYPE_ENUM
    {
        ACCURATE = 1,
    }
}
