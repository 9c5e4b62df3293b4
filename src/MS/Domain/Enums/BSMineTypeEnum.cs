namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查对象: the inspection object of a statistics row; its values are T_BS_SAFE_CHECK.CHECKOBJECT
    /// numbers (above 0). Develop (0) stands for all objects together.
    /// </summary>
    public enum BSMineTypeEnum
    {
        Develop = 0,
    }
}
