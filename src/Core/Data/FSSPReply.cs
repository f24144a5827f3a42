using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The reply to a request of the bailiff service.
    /// </summary>
    public class FSSPReply
    {
        public long Id { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual ICollection<FSSPReplyItem> FSSPReplyItem { get; set; }
    }
}
