namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Kinds of decisions of the bailiff service: a restriction on a debtor's machines, or the
    /// cancellation of an earlier one.
    /// </summary>
    public static class RequestByDecisionTypeConsts
    {
        public const long Restriction = 1;

        public const long CancelRestriction = 2;
    }
}
