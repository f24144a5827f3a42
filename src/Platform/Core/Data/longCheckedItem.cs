using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// An item offered for checking; every item of a list shares the list of checked ids.
    /// </summary>
    [NotMapped]
    public class longCheckedItem
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public List<long> CheckedList { get; set; }
    }
}
