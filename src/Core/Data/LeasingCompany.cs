/*
 * Entity for a leasing company, identified by Id, with its address.
 */
namespace IS.DaldeNia.Core.Data
{
    public class LeasingCompany
    {
        public long Id { get; set; }

        public string Address { get; set; }
    }
}
