using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class JuridicalPerson : Person
    {
        public string Kpp { get; set; }

        public string Ogrn { get; set; }

        /// <summary>
        /// The name as the bailiff service's requests are matched on: upper case, without spaces,
        /// quotes, brackets, dashes and the like, Ё as Е.
        /// </summary>
        public string NameForFssp { get; set; }

        /// <summary>
        /// The organisation type of the person has been changed.
        /// </summary>
        public bool OrganizationTypeChange { get; set; }

        public long? JuridicalPersonSubsidiary_Id { get; set; }

        /// <summary>
        /// The organisation this one is a subsidiary of.
        /// </summary>
        public virtual JuridicalPerson JuridicalPersonSubsidiary { get; set; }
    }
}
