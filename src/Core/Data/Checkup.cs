using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A technical check-up of a car.
    /// </summary>
    public class Checkup
    {
        public long Id { get; set; }

        public long Car_Id { get; set; }

        public DateTime CheckupDate { get; set; }
    }
}
