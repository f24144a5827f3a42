/*
 * Adds INN/KPP lookups for legal persons used when creating or updating one. They find other
 * records that already carry the same INN and KPP pair. Both lookups return null instead of a list
 * when either code is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Data Access Object для сущности (Лицо юридическое)
    /// </summary>
    public class JuridicalPersonWebDAO : JuridicalPersonDAO
    {

        public JuridicalPersonWebDAO(UnitOfWorkBase context)
            : base(context)
        { }
        
        public List<JuridicalPerson> GetByJuridicalPersonInnKppForCreate(long number, string inn, string kpp)
        {
            if (!string.IsNullOrWhiteSpace(inn) && !string.IsNullOrWhiteSpace(kpp))
            {
                return DbSetView.Where(x => x.Number != number && x.Inn == inn && x.Kpp == kpp).ToList();
            }

            return null;
        }

        /// <summary>
        /// Works like the create check but also excludes the record being edited by Id. For
        /// example, Number 10 and Id 3 skip both the record numbered 10 and the record with Id 3.
        /// Callers must handle a null result when inn or kpp is blank.
        /// </summary>
        public List<JuridicalPerson> GetByJuridicalPersonInnKppForUpdate(long number, long id, int version, string inn, string kpp)
        {
            if (!string.IsNullOrWhiteSpace(inn) && !string.IsNullOrWhiteSpace(kpp))
            {
                return DbSetView.Where(x => x.Number != number && x.Id != id && 
                    x.Inn == inn && x.Kpp == kpp).ToList();
            }

            return null;
        }
    }
}
