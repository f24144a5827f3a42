using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A person found by its name with spaces and punctuation removed (NameNew, upper case).
    /// </summary>
    [NotMapped]
    public class FoundPersonView
    {
        public long Id { get; set; }
        public string NameNew { get; set; }
        public DateTime? BirthDate { get; set; }
    }
}
