namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>
    /// The group of a person (PersonGroup_Id of the person views).
    /// </summary>
    public enum PersonGroupEnum
    {
        Physical = 1,
        Juridical = 2
    }
}
