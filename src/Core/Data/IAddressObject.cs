namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An object of an address classifier (KLADR or FIAS), as IAddressClassifierDAO returns it.
    /// </summary>
    public interface IAddressObject
    {
    }
}
