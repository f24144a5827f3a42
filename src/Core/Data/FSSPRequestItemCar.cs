namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A machine that a decision of the bailiff service names: by chassis (works) number or, without
    /// one, by engine number.
    /// </summary>
    public class FSSPRequestItemCar
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string ChassisNumber { get; set; }

        public string EngineNumber { get; set; }

        /// <summary>
        /// The machine found for it (it keeps this one's key).
        /// </summary>
        public virtual FSSPReplyCar FSSPReplyCar { get; set; }
    }
}
