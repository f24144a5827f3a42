using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A status in the history of an add-mark request: its type, who set it, when, and a note.
    /// </summary>
    public class AddMarkRequestStatus
    {
        public long Id { get; set; }

        public DateTime AddDate { get; set; }

        public string Note { get; set; }

        public long? AddMarkRequest_Id { get; set; }

        public virtual AddMarkRequest AddMarkRequest { get; set; }

        public long? AddMarkRequestStatusType_Id { get; set; }

        public virtual AddMarkRequestStatusType AddMarkRequestStatusType { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }
    }
}
