namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// The level of a node of the address tree, from the root down.
    /// </summary>
    public enum KladrType
    {
        Все,
        Регион,
        Район,
        РайонРегиона,
        Город,
        Поселок
    }
}
