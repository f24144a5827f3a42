namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Ids of the solutions of a protocol of an administrative violation.
    /// </summary>
    public static class ProtocolSolutionConsts
    {
        public const long ConsideredInIGTN = 1;

        public const long SubmittedToCourt = 2;
    }
}
