namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Persons of an inspectorate holding a valid tractor-driver licence (UTM).
    /// </summary>
    public class APDriverInfo
    {
        public long? Inspectorate_Id { get; set; }

        public int DriverCount { get; set; }
    }
}
