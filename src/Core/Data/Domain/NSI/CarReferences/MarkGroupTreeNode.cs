using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Core.Data.Consts;

namespace IS.DaldeNia.Core.Data.Domain.NSI.CarReferences
{
    /// <summary>
    /// A node of the model tree: a group or a model name.
    /// </summary>
    [NotMapped]
    public class MarkGroupTreeNode
    {
        public long Id { get; set; }

        public long? ParentId { get; set; }

        public MarkGroupType Type { get; set; }

        public string Name { get; set; }

        public string ChildMarkGroupString { get; set; }

        /// <summary>
        /// The group's first model name is the placeholder "ТЕСТ".
        /// </summary>
        public bool IsHasCarName { get; set; }

        public long? Inspectorate_Id { get; set; }

        public long? MarkId { get; set; }

        public int Level { get; set; }
    }
}
