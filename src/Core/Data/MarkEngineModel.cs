namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An engine model fitted to a mark.
    /// </summary>
    public class MarkEngineModel
    {
        public long Id { get; set; }

        public long Mark_Id { get; set; }

        public long? EngineModel_Id { get; set; }

        public virtual EngineModel EngineModel { get; set; }
    }
}
