using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A debtor of a request beside what the reply found (for a UTM request, with the licence).
    /// </summary>
    [NotMapped]
    public class FSSPRequestItemView
    {
        public long Id { get; set; }

        public string CodeRequest { get; set; }

        public string UserRequest { get; set; }

        public string NameRequest { get; set; }

        public string INNRequest { get; set; }

        public string TypePersonRequest { get; set; }

        public string INNReply { get; set; }

        public string NameReply { get; set; }

        public string AddressReply { get; set; }

        public string UtmSerieReply { get; set; }

        public string UtmNumberReply { get; set; }

        public string UtmCategoryReply { get; set; }

        public string UtmIssueDateReply { get; set; }

        public string UtmEndDateReply { get; set; }

        public string UtmSpecialMarksReply { get; set; }
    }
}
