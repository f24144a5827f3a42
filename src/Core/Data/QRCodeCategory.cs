namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A category of QR codes: the TALTATOR category and operation, and the budget code (KBK).
    /// </summary>
    public class QRCodeCategory
    {
        public long Id { get; set; }

        public string Category { get; set; }

        public string KBK { get; set; }

        public string OperationNameTALTATOR { get; set; }
    }
}
