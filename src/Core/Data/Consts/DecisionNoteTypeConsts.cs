namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// How a decision of the bailiff service on a debtor's machines was carried out.
    /// </summary>
    public static class DecisionNoteTypeConsts
    {
        public const long Completed = 1;

        public const long PartCompleted = 2;

        public const long NotCompleted = 3;
    }
}
