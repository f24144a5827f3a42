namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The tax office (ИМНС) the export is addressed to.
    /// </summary>
    public class Imns
    {
        public string ImnsCode { get; set; }

        public string ImnsName { get; set; }
    }
}
