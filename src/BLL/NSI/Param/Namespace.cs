// The parameter types DAOs take live in this namespace; PersonTotalCounter imports it.
namespace IS.DaldeNia.BLL.NSI.Param
{
}
