namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A document on the education of a physical person.
    /// </summary>
    public class EducationDocument
    {
        public long Id { get; set; }

        public long? PhysicalPerson_Id { get; set; }
    }
}
