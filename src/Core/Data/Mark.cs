/*
 * Entity for a reference mark, holding its flags, optional physical data and the rows it links to.
 * Each link is a nullable key with a virtual navigation property beside it, so Entity Framework
 * can load the related row on demand; Country_Id alone has no navigation property.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A mark (make and model) of the reference, under a model name, kept by an inspectorate.
    /// </summary>
    public class Mark
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public string Note { get; set; }

        public bool IsOsagoRequired { get; set; }

        public bool IsNotCheckUp { get; set; }

        public bool IsNot1KCH { get; set; }

        /// <summary>
        /// Mass, MaxSpeed, Length, Width, Height and EngineCount are int?, so a missing value is
        /// null rather than 0.
        /// </summary>
        public int? Mass { get; set; }

        public int? MaxSpeed { get; set; }

        public int? Length { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public int? EngineCount { get; set; }

        public long? Country_Id { get; set; }

        public long? CarName_Id { get; set; }

        public virtual CarName CarName { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }

        public long? MoverType_Id { get; set; }

        public virtual MoverType MoverType { get; set; }

        public long? EngineType_Id { get; set; }

        public virtual EngineType EngineType { get; set; }

        /// <summary>
        /// The add-mark request the mark was created by.
        /// </summary>
        public long? AddMarkRequest_Id { get; set; }

        public virtual AddMarkRequest AddMarkRequest { get; set; }

        /// <summary>
        /// Links to factories go through MarkOriginFactory rows, which carry the per-link IsDefault
        /// flag, instead of a direct collection of OriginFactory.
        /// </summary>
        public virtual ICollection<MarkOriginFactory> MarkOriginFactory { get; set; }
    }
}
