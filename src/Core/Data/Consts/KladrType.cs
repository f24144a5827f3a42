namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// The level of a node of the address tree, from the root down. PersonDAO names the levels in
    /// Russian, PersonWebDAO in English: the same values under both names.
    /// </summary>
    public enum KladrType
    {
        Все,
        Регион,
        Район,
        РайонРегиона,
        Город,
        Поселок,
        administrative = Все,
        region = Регион,
        municipalDistrict = Район,
        regionDistrict = РайонРегиона,
        city = Город,
        village = Поселок
    }
}
