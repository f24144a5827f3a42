namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// FIAS address object levels (AOLEVEL).
    /// </summary>
    public enum EnumAddressObjectLevel
    {
        District = 3,
        City = 4,
        Village = 6,
        Sreet = 7,
        PlanStructure = 65
    }
}
