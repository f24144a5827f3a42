namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Ids of the deregistration reasons that the code names.
    /// </summary>
    public static class DeregistrationReasonConsts
    {
        /// <summary>
        /// The machine is written off (scrapped).
        /// </summary>
        public const long WriteOff = 2;
    }
}
