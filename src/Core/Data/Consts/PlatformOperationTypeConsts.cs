namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Ids of the operation types that the code names by constant (others, such as registration 8,
    /// deregistration 14 and change 25, it names by number).
    /// </summary>
    public static class PlatformOperationTypeConsts
    {
        /// <summary>
        /// A duplicate of the registration certificate is issued.
        /// </summary>
        public const long CarDuplicateOperation = 26;

        /// <summary>
        /// Units of the machine are handed in without a ПСМ.
        /// </summary>
        public const long CarAggregateWithoutPsmOperation = 99;
    }
}
