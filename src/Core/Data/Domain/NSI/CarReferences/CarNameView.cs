using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data.Domain.NSI.CarReferences
{
    /// <summary>
    /// A model name with a mark of a car registered under it (fnGetCar).
    /// </summary>
    [NotMapped]
    public class CarNameView
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public long? MarkGroup_Id { get; set; }

        public MarkGroup MarkGroup { get; set; }

        public long? Inspectorate_Id { get; set; }

        public Inspectorate Inspectorate { get; set; }

        public long Mark_Id { get; set; }
    }
}
