namespace IS.DaldeNia.Core.Data.Dto
{
    /// <summary>
    /// A person offered for selection in the web client.
    /// </summary>
    public class PersonSelectedWeb
    {
        public long PersonId { get; set; }

        public string FullName { get; set; }

        public bool IsSelectedForSearch { get; set; }
    }
}
