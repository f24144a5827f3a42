using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A group of the model tree (vehicle type, then subgroups down to the leaves that hold the
    /// model names). The ids are fixed: the code names some of them (MarkGroupConsts).
    /// </summary>
    public class MarkGroup
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        public string Name { get; set; }

        public long? ParentMarkGroup_Id { get; set; }

        public virtual MarkGroup ParentMarkGroup { get; set; }

        [InverseProperty("ParentMarkGroup")]
        public virtual ICollection<MarkGroup> ChildMarkGroup { get; set; } = new List<MarkGroup>();

        public int? GroupLevel { get; set; }

        public int GroupPosition { get; set; }

        public bool IsLeaf { get; set; }

        public long? CarType_Id { get; set; }

        public virtual CarType CarType { get; set; }

        /// <summary>
        /// The quoted ids of the group and all its descendants, comma-separated ('1','2'); set by
        /// MarkGroupDAO.RefreshStaticList for groups that have children.
        /// </summary>
        [NotMapped]
        public string ChildMarkGroupString { get; set; }
    }
}
