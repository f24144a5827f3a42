using System;
using System.Collections.Generic;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An administrative violation of a person.
    /// </summary>
    public class AdministrativeViolation
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public DateTime ViolationDate { get; set; }

        /// <summary>
        /// The type of the offender: 1 a citizen, 2 a juridical person, 3 an official, 4 an
        /// entrepreneur.
        /// </summary>
        public long TypePerson_Id { get; set; }

        /// <summary>
        /// The article of the code of administrative offences, as written ("ч.1 ст.19.5").
        /// </summary>
        public string ArticleViolations { get; set; }

        public decimal Sum { get; set; }

        /// <summary>
        /// The solution of the protocol (ProtocolSolutionConsts).
        /// </summary>
        public long? ProtocolSolution_Id { get; set; }

        public virtual ICollection<PaidAction> PaidAction { get; set; }
    }
}
