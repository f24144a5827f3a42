/*
 * A reference-book row with an id and a code string.
 */
namespace IS.DaldeNia.Core.Data
{
    public class Category
    {
        public long Id { get; set; }

        public string Code { get; set; }
    }
}
