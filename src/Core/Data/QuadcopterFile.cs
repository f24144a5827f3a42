using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A video file of a drone inspection.
    /// </summary>
    public class QuadcopterFile
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public DateTime? VideoDate { get; set; }

        public long? QuadcopterCar_Id { get; set; }

        public virtual QuadcopterCar QuadcopterCar { get; set; }
    }
}
