/*
 * Carries one flattened mark row with its model name, group and inspectorate, each as both a key
 * and display text; [NotMapped] keeps it out of the Entity Framework model, so no table is built
 * for it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data.Domain.NSI.CarReferences
{
    /// <summary>
    /// A row of vwMark: a mark with its model name, group and inspectorate.
    /// </summary>
    [NotMapped]
    public class MarkView
    {
        public long Id { get; set; }

        /// <summary>
        /// The inspectorate's key and its code both come with the row, so the code can be shown
        /// without another lookup.
        /// </summary>
        public long Inspectorate_Id { get; set; }

        public int InspectorateCode { get; set; }

        public long MarkGroup_Id { get; set; }

        public string MarkGroup { get; set; }

        public long CarName_Id { get; set; }

        public string CarName { get; set; }

        public string Mark { get; set; }

        public bool IsActive { get; set; }

        public bool IsOsagoRequired { get; set; }

        public string Note { get; set; }

        public bool IsNotCheckUp { get; set; }

        public bool IsNot1KCH { get; set; }

        /// <summary>
        /// The technical figures below are nullable: null means no value is held for the mark, not
        /// zero.
        /// </summary>
        public int? Mass { get; set; }

        public int? MaxSpeed { get; set; }

        public int? Length { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public string MoverType { get; set; }

        public string EngineType { get; set; }

        public int? EngineCount { get; set; }

        public long? Country_Id { get; set; }

        /// <summary>
        /// The cars of the mark (MarkDAO.GetForConcat).
        /// </summary>
        public int CountCars { get; set; }
    }
}
