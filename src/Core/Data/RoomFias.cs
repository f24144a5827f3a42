namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A FIAS room (row of RoomFiasSet) of the house HouseGUID; FlatTypeString and RoomTypeString
    /// are the short names of its flat and room types.
    /// </summary>
    public class RoomFias : IAddressObject
    {
        public string RoomGUID { get; set; }

        public string HouseGUID { get; set; }

        public string RegionCode { get; set; }

        public string FlatNumber { get; set; }

        public int? FlatType { get; set; }

        public string PostalCode { get; set; }

        public int? LiveStatus { get; set; }

        public int? RoomType { get; set; }

        public string RoomTypeString { get; set; }

        public string FlatTypeString { get; set; }
    }
}
