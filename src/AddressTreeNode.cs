/*
 * Plain data holder for one address tree node, linked to its parent through the nullable ParentId.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using IS.DaldeNia.Core.Data.Consts;

    public class AddressTreeNode
    {
        public long? Id { get; set; }

        public long? ParentId { get; set; }

        public KladrType Type { get; set; }

        public string Name { get; set; }

        public bool IsChecked { get; set; }
    }
}
