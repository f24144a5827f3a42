namespace IS.DaldeNia.Core.Data.Consts.NSI
{
    /// <summary>
    /// The statuses of a request to the bailiff service that the DAOs test for.
    /// </summary>
    public static class FSSPRequestServiceConsts
    {
        public const int SendToFssp = 1;

        public const int GotSPI = 2;

        public const int CancelProcessing = 3;
    }
}
