namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A car given in leasing by a leasing company.
    /// </summary>
    public class Leasing
    {
        public long Id { get; set; }

        public virtual Car Car { get; set; }

        public virtual LeasingCompany LeasingCompany { get; set; }
    }
}
