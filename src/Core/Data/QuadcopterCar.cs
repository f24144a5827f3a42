namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A machine seen in a drone inspection: scheduled when linked to a car operation; Archive is
    /// null while active and true once archived.
    /// </summary>
    public class QuadcopterCar
    {
        public long Id { get; set; }

        public long? CarOperation_Id { get; set; }

        public bool? Archive { get; set; }
    }
}
