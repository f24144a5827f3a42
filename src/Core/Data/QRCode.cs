using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A QR code made by an inspector.
    /// </summary>
    public class QRCode
    {
        public long Id { get; set; }

        public string Code { get; set; }

        public DateTime CreateDate { get; set; }

        public bool IsPP { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }
    }
}
