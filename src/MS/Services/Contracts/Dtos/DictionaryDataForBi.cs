namespace NORNEZA.MS.Services.Contracts.Dtos
{
    /// <summary>
    /// The value one organisation sent for an analysis table: the form's name and its total.
    /// </summary>
    public class DictionaryDataForBi
    {
        public Guid? SendOrgID { get; set; }

        public string Key { get; set; }

        public int Value { get; set; }
    }
}
