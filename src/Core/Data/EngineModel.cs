using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An engine model of an inspectorate's reference: power in kW and hp (LS), volume, a note.
    /// </summary>
    public class EngineModel
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public decimal? EnginePowerKW { get; set; }

        public decimal? EnginePowerLS { get; set; }

        public decimal? EngineVolume { get; set; }

        public bool IsActive { get; set; }

        public string Note { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }
    }
}
