namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Ids of the top-level groups of the model tree (the children of the root group 1).
    /// </summary>
    public static class MarkGroupConsts
    {
        /// <summary>
        /// The root group; the tax-service export (ImnsLoader) climbs a car's group up to it or to
        /// SelfPropelled, Tractor, Trailer or SemiTrailer.
        /// </summary>
        public const long Main = 1;

        public const long SelfPropelled = 7;

        public const long SemiTrailer = 8;

        public const long Tractor = 2;

        public const long Trailer = 3;

        public const long RoadBuilding = 4;

        public const long Agricultural = 5;

        public const long Other = 6;

        /// <summary>
        /// The combine harvester groups inside Agricultural: grain, forage and potato.
        /// </summary>
        public const long KombineZ = 9;

        public const long KombineK = 10;

        public const long KombineP = 11;
    }
}
