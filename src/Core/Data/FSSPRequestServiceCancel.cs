using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The cancellation of a request to the bailiff service.
    /// </summary>
    public class FSSPRequestServiceCancel
    {
        public long Id { get; set; }

        public long? FSSPRequestService_Id { get; set; }

        public virtual FSSPRequestService FSSPRequestService { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }

        public string ExternalKey { get; set; }
    }
}
