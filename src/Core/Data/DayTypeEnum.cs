namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Ids of the rows of DayTypeSet that the code refers to.
    /// </summary>
    public enum DayTypeEnum : long
    {
        WorkStart = 1,
        NotWork = 2
    }
}
