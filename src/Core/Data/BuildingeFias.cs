namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A FIAS house as a building of an address object (FiasDAO.GetBuildings).
    /// </summary>
    public class BuildingeFias : HouseFias
    {
    }
}
