/*
 * Identity document type lookups by integer code, returning either the entity or only its name,
 * plus a list of every type.
 */
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.DAL.NSI    
{
    public interface IIdentityDocumentTypeDAO
    {
        IdentityDocumentType GetByCode(int code);
        string GetIdentityDocumentTypeNameByCode(int code);
        List<IdentityDocumentType> GetAll();
    }
}
