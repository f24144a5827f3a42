namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A presentment made to a person or to an official.
    /// </summary>
    public class Presentment
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public long? OfficialPerson_Id { get; set; }
    }
}
