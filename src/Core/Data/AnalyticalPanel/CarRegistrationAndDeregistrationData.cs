namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Car registrations and deregistrations of one month.
    /// </summary>
    public class CarRegistrationAndDeregistrationData
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public int RegistrationCount { get; set; }

        public int DeregistrationCount { get; set; }
    }
}
