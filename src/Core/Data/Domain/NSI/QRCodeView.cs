/*
 * Holds one QR code row with its creation date and the inspector's full name; [NotMapped] keeps it
 * out of the Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data.Domain.NSI
{
    /// <summary>
    /// A row of vwQRCode.
    /// </summary>
    [NotMapped]
    public class QRCodeView
    {
        public long Id { get; set; }

        public string Code { get; set; }

        public DateTime CreateDate { get; set; }

        public bool IsPP { get; set; }

        public string FullNameInspector { get; set; }
    }
}
