namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// The kind of a node of the model tree: a group, or a model name under a leaf group. The
    /// web pages name the same two kinds CarType/Type and CarTypeGroup/Model.
    /// </summary>
    public enum MarkGroupType
    {
        MarkGroup = 0,
        CarName = 1,
        CarType = MarkGroup,
        CarTypeGroup = CarName,
        Model = CarName,
        Type = CarName
    }
}
