namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A print template: a file in the templates folder, not a row.
    /// </summary>
    public class PrintTemplate
    {
        public string FileName { get; set; }

        public bool IsHasCustom { get; set; }
    }
}
