/*
 * Data access for identity document types, built on the shared AbstractDAO base. It lists types,
 * looks them up by integer code and turns a code into a name; the name lookup reuses GetByCode and
 * throws when no row matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Dto;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;


namespace IS.DaldeNia.DAL.NSI
{
    public class IdentityDocumentTypeDAO : AbstractDAO<IdentityDocumentType>, IIdentityDocumentTypeDAO
    {
        public IdentityDocumentTypeDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public override List<IdentityDocumentType> GetAll()
        {
            // Reads through DbSetView rather than DbSet, leaves out the row with Id 27 and sorts
            // the result by Name.
            return DbSetView.Where(x => x.Id != 27).OrderBy(x => x.Name).ToList();
        }

        public IdentityDocumentType GetByCode(int code)
        {
            return DbSet.FirstOrDefault(x => x.Code == code);
        }

        public int GetCodeById(long id)
        {
            // First throws if no row has this id, including when id is 27, and Code.Value throws
            // when the stored Code is null.
            return DbSet.Where(x => x.Id != 27).First(x => x.Id == id).Code.Value;
        }

        public string GetIdentityDocumentTypeNameByCode(int code)
        {
            var identityDocumentType = this.GetByCode(code);
            if (identityDocumentType == null)
            {
                throw new Exception("Неизвестный код идентифицирующего документа");
            }
            return identityDocumentType.Name;
        }
    }
}
