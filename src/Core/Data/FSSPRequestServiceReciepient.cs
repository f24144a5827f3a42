namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A bailiff department that receives requests: its code (CodeVKSP) and region code (CodeVKTO).
    /// </summary>
    public class FSSPRequestServiceReciepient
    {
        public long Id { get; set; }

        public string CodeVKTO { get; set; }

        public string CodeVKSP { get; set; }
    }
}
