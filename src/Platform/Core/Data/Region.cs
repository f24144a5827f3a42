namespace IS.DaldeNia.Platform.Core.Data
{
    public class Region
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
