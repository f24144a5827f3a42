namespace IS.DaldeNia.Core.Data
{
    public class EngineModel
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
