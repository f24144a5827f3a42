namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A FIAS address taken apart: the address object of each level, the house and the room.
    /// </summary>
    public class AddressObject
    {
        public FiasAddressObject District { get; set; }

        public FiasAddressObject City { get; set; }

        public FiasAddressObject Village { get; set; }

        public FiasAddressObject PlanStructure { get; set; }

        public FiasAddressObject Street { get; set; }

        public HouseFias House { get; set; }

        public RoomFias Room { get; set; }

        /// <summary>
        /// Puts the object in the place of its level; an object of another level is left out.
        /// </summary>
        public void SetAddress(FiasAddressObject addressObject)
        {
            switch ((EnumAddressObjectLevel?)addressObject.AOLevel)
            {
                case EnumAddressObjectLevel.District: District = addressObject; break;
                case EnumAddressObjectLevel.City: City = addressObject; break;
                case EnumAddressObjectLevel.Village: Village = addressObject; break;
                case EnumAddressObjectLevel.PlanStructure: PlanStructure = addressObject; break;
                case EnumAddressObjectLevel.Sreet: Street = addressObject; break;
            }
        }
    }
}
