namespace NORNEZA.BaseData.Domain.Model
{
    /// <summary>
    /// An option of a cascading selection: its value and its label.
    /// </summary>
    public class ControlNodelModel
    {
        public string Value { get; set; }

        public string Label { get; set; }
    }
}
