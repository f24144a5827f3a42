/*
 * Address classifier lookups keyed by a code string. Each level has its own method: region or
 * district, city, village, street, house and room, and each returns IAddressObject items.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;
using System.Data.Entity;
using System.Xml.Serialization;

namespace IS.DaldeNia.DAL.NSI
{
    public interface IAddressClassifierDAO
    {
        List<IAddressObject> GetRegionDictrictObjects(string code);
        List<IAddressObject> GetCityObjects(string code);
        List<IAddressObject> GetVillageObjects(string code);
        List<IAddressObject> GetStreetObjects(string code);
        List<IAddressObject> GetHouses(string code);
        List<IAddressObject> GetRooms(string code);
        /// <summary>
        /// The index is the return value, and a description comes back through the out parameter.
        /// </summary>
        string GetIndex(string code, out string description);
        /// <summary>
        /// Buildings are looked up by code, guid and house number together.
        /// </summary>
        List<IAddressObject> GetBuildings(string code, string guid, string houseNumber);
    }
}
