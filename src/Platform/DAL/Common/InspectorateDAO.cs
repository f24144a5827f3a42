/*
 * Data access to inspectorates with only the behaviour it inherits from AbstractDAO.
 */
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public class InspectorateDAO : AbstractDAO<Inspectorate>
    {
        public InspectorateDAO(UnitOfWorkBase context) : base(context)
        {
        }
    }
}
