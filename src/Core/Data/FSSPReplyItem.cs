using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A debtor found in the register for a request item, with the machines or the licence of the
    /// reply and, for a decision, how it was carried out.
    /// </summary>
    public class FSSPReplyItem
    {
        public long Id { get; set; }

        public virtual FSSPReply FSSPReply { get; set; }

        public virtual FSSPRequestItem FSSPRequestItem { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }

        public long? Person_Id { get; set; }

        public string Name { get; set; }

        public string INN { get; set; }

        public string Address { get; set; }

        public bool? IsFiz { get; set; }

        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// One of DecisionNoteTypeConsts.
        /// </summary>
        public long? DecisionNoteType_Id { get; set; }

        public string DecisionNoteComment { get; set; }

        public virtual ICollection<FSSPReplyCar> FSSPReplyCar { get; set; } = new List<FSSPReplyCar>();

        public virtual FSSPReplyUtm FSSPReplyUtm { get; set; }
    }
}
