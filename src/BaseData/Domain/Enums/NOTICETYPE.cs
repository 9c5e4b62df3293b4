namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 消息类型: the kind of a notice sent to a person.
    /// </summary>
    public enum NOTICETYPE
    {
        ProgramedTaskExecResultTask = 0,
    }
}
