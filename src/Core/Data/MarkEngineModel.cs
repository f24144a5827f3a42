namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An engine model fitted to a mark; at most one per mark is the default.
    /// </summary>
    public class MarkEngineModel
    {
        public long Id { get; set; }

        public long? Mark_Id { get; set; }

        public virtual Mark Mark { get; set; }

        public long? EngineModel_Id { get; set; }

        public virtual EngineModel EngineModel { get; set; }

        public bool IsDefault { get; set; }
    }
}
