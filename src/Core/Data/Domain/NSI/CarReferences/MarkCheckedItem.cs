using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace IS.DaldeNia.Core.Data.Domain.NSI.CarReferences
{
    /// <summary>
    /// A mark name offered for checking under a group and model name; Id is the group's id.
    /// </summary>
    [NotMapped]
    public class MarkCheckedItem
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string CarName { get; set; }

        /// <summary>
        /// The ids of the marks of that name.
        /// </summary>
        public List<long> IdList { get; set; }

        /// <summary>
        /// The ids of the marks the user has checked.
        /// </summary>
        public List<long> CheckedList { get; set; }

        public bool IsChecked
        {
            get { return IdList != null && CheckedList != null && IdList.Any(CheckedList.Contains); }
        }
    }
}
