/*
 * Reads person records through the shared unit of work, mostly as raw SQL over the vwPerson,
 * vwPersonLight, vwPersonLightFull and vwPersonCommon views, with {n} placeholders filled from
 * trailing arguments. Some methods only build query text (GetQueryAllForSelectedPerson,
 * GetPersonViewQueryWithPaging, GetPersonByFIOAndBirthdateQuery), and others run it, sometimes
 * wrapped in a COUNT(*) subquery and a GetPaging row-number window. Because of that split, the
 * placeholder indexes in the built text must match the argument order at the executing call. A few
 * methods write data: the group change checks linked records and then calls a stored procedure,
 * and deletion is handed to PersonDAO. Most single-row reads use Single, so they throw when no row
 * matches.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
  /// <summary>
  /// Data access object for PersonView rows; it inherits the _unitOfWork used by every query and
  /// overrides GetAll, GetById and DeleteAndCommit from AbstractDAO.
  /// </summary>
  public class PersonViewDAO : AbstractDAO<PersonView>,IPersonViewDAO
  {
    /// <summary>
    /// Message used by both Get overloads (charge and payment) when they wrap a failure; the
    /// original exception is kept as the inner exception.
    /// </summary>
    private string errorMessage = "Ошибка получения данных по лицу:";
    public PersonViewDAO(UnitOfWorkBase context) : base(context) { }
	#region only Platform method

    /// <summary>
    /// Reads one summary row from the table function, passing the date first and the person number
    /// second, as the function's argument order requires. SingleOrDefault throws if the function
    /// yields more than one row.
    /// </summary>
    public IS.DaldeNia.Core.Data.Domain.NSI.Person.Views.PersonSummuryView GetSummury(long personNumber, DateTime date)
    {
      var res = _unitOfWork.ExecuteQuery<IS.DaldeNia.Core.Data.Domain.NSI.Person.Views.PersonSummuryView>("SELECT *,ROW_NUMBER() OVER(ORDER BY count DESC) AS Row FROM fnGetSummuryOnPerson({0},{1})", date, personNumber).SingleOrDefault();

      // When the function returns no row, the caller still gets a view with every counter set to
      // zero, so it never has to check for null.
      if (res==null)
      {
        return new Core.Data.Domain.NSI.Person.Views.PersonSummuryView()
        {
          Count = 0,
          TempRegistration = 0,
          WithCheckup = 0,
          WithCheckupTempRegistration = 0,
          WithoutGRZ = 0,
          CheckupShownCount = 0
        };
      }

      return res;
    }

    /// <summary>
    /// Same pattern as GetSummury but against the payment summary function. Its zero-filled
    /// fallback also resets the two residue fields.
    /// </summary>
    public IS.DaldeNia.Core.Data.Domain.NSI.Person.Views.PersonSummuryView GetSummuryPayment(long personNumber, DateTime date)
    {
      var res = _unitOfWork.ExecuteQuery<IS.DaldeNia.Core.Data.Domain.NSI.Person.Views.PersonSummuryView>("SELECT *,ROW_NUMBER() OVER(ORDER BY count DESC) AS Row FROM fnGetSummuryPaymentOnPerson({0},{1})", date, personNumber).SingleOrDefault();

      if (res == null)
      {
        return new Core.Data.Domain.NSI.Person.Views.PersonSummuryView()
        {
          Count = 0,
          TempRegistration = 0,
          WithCheckup = 0,
          WithCheckupTempRegistration = 0,
          WithoutGRZ = 0,
          CheckupShownCount = 0,
          DutyResidue = 0,
          GovernmentDutyResidue = 0
        };
      }

      return res;
    }

    /// <summary>
    /// Returns active rows with a reduced column set; without an inspectorate id it returns active
    /// persons of every inspectorate.
    /// </summary>
    public List<IS.DaldeNia.Core.Data.PersonView> GetForPresentment(long? inspectorate_Id)
    {
      if (!inspectorate_Id.HasValue)
      {
        return _unitOfWork.ExecuteQuery<IS.DaldeNia.Core.Data.PersonView>("SELECT InspectorateCode,Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,Inspectorate_Id FROM vwPersonCommon WHERE IsActive = 1").ToList();
      }
      return _unitOfWork.ExecuteQuery<IS.DaldeNia.Core.Data.PersonView>("SELECT InspectorateCode,Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,Inspectorate_Id FROM vwPersonCommon WHERE Inspectorate_Id={0} AND IsActive = 1", inspectorate_Id).ToList();
    }


    /// <summary>
    /// Builds the filter text with the current user's universal flag and runs it. An empty query
    /// string means no person group was selected, and the method then returns an empty list without
    /// touching the database.
    /// </summary>
    public List<IS.DaldeNia.Core.Data.PersonView> GetAllForSelectedPerson(bool isOnlyIndividualBusinessmen, bool isPhysical, bool isJuridical, bool isEpgu, long? inspectorate_Id)
    {
      var sql = GetQueryAllForSelectedPerson(isOnlyIndividualBusinessmen, isPhysical, isJuridical, isEpgu, Current.IsUniversal, inspectorate_Id);

      if (!string.IsNullOrWhiteSpace(sql))
      {
        // The text already went through BuildQueryString inside GetQueryAllForSelectedPerson, so
        // it is executed with the variant that does not build it again.
        return _unitOfWork.ExecuteQueryWithoutBuildQuery<IS.DaldeNia.Core.Data.PersonView>(sql).ToList();
      }
      return new List<PersonView>();
    }

    /// <summary>
    /// Builds a complete select or, with returnedCount, a COUNT(*) over vwPersonCommon, and returns
    /// string.Empty when the flags select no group. The row filter is always a WHERE clause that
    /// starts with IsActive = 1. Any later " AND ..." pieces depend on that WHERE having been
    /// appended first.
    /// </summary>
    public string GetQueryAllForSelectedPerson(bool isOnlyIndividualBusinessmen, bool isPhysical, bool isJuridical, bool isEpgu, bool isUniversal, long? inspectorate_Id, bool returnedCount = false)
    {
      string sql = string.Empty;

      if (!returnedCount)
      {
        sql = "SELECT InspectorateCode,Id,Inn,Version,Number,Name,Ogrn,Kpp,OkatoCode,Note,Snils,HasNoGostax,IsLiquidated,IsReceivership,PersonGroupName,Address,PersonGroup_Id,Inspectorate_Id, BirthDate,IdentityDocument,IdentityDocumentNumber,IdentityDocumentType_Id,IdentityDocumentIssued,IdentityDocumentIssueDate,JuridicalPersonParentCompany_Id FROM vwPersonCommon ";
      }
      else
      {
        sql = "SELECT COUNT(*) FROM vwPersonCommon";
      }

      // In this branch isOnlyIndividualBusinessmen and isUniversal are ignored. For example,
      // isPhysical=true, isJuridical=false and inspectorate 7 give " WHERE IsActive = 1 AND
      // PersonGroup_Id <> {Juridical} AND Inspectorate_Id = 7".
      if (isEpgu)
      {
        // This early return ensures one of the three following branches always adds the WHERE that
        // the inspectorate condition extends.
        if (!isPhysical && !isJuridical)
        {
          return string.Empty;
        }

        if (isPhysical && isJuridical)
        {
          sql += " WHERE IsActive = 1";
        }
        else if (isPhysical && !isJuridical)
        {
          sql += string.Format(" WHERE IsActive = 1 AND PersonGroup_Id <> {0}", (long)PersonGroupEnum.Juridical);
        }
        else if (!isPhysical && isJuridical)
        {
          sql += string.Format(" WHERE IsActive = 1 AND PersonGroup_Id = {0}", (long)PersonGroupEnum.Juridical);
        }

        if (inspectorate_Id.HasValue)
        {
          sql += string.Format(" AND Inspectorate_Id = {0}", inspectorate_Id);
        }
      }
      else
      {
        // Here at least one of physical, individual-businessmen or juridical is set, so the
        // three-way branch below always adds a WHERE.
        if (!isPhysical && !isJuridical && !isOnlyIndividualBusinessmen)
        {
          return string.Empty;
        }

        // For non-universal users the individual-businessmen filter returns at once. It pins the
        // inspectorate and writes the literal null into the SQL when no id is given, for example "
        // WHERE Inspectorate_Id=null AND IsActive = 1 ...".
        if (isOnlyIndividualBusinessmen && !isUniversal)
        {
          if (isJuridical)
          {
            return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id=" +
                                        (!inspectorate_Id.HasValue ? "null" : inspectorate_Id.ToString()) +
                                        " AND IsActive = 1 AND PersonGroupName <> 'ФЛ' ");
          }
          return _unitOfWork.BuildQueryString(sql + string.Format(" WHERE Inspectorate_Id={0} AND IsActive = 1 AND PersonGroup_Id<>{1} AND PersonGroupName<> '{2}'",
                                     (!inspectorate_Id.HasValue ? "null" : inspectorate_Id.ToString()), (long)PersonGroupEnum.Juridical, "ФЛ"));
        }

        // Individual businessmen count on the non-juridical side here, so, for example,
        // isOnlyIndividualBusinessmen alone produces "PersonGroup_Id <> {Juridical}", and the
        // check below then also excludes the 'ФЛ' group name.
        if ((isPhysical || isOnlyIndividualBusinessmen) && isJuridical)
        {
          sql += " WHERE IsActive = 1";
        }
        else if ((isPhysical || isOnlyIndividualBusinessmen) && !isJuridical)
        {
          sql += string.Format(" WHERE IsActive = 1 AND PersonGroup_Id <> {0}", (long)PersonGroupEnum.Juridical);
        }
        else if (!(isPhysical || isOnlyIndividualBusinessmen) && isJuridical)
        {
          sql += string.Format(" WHERE IsActive = 1 AND PersonGroup_Id = {0}", (long)PersonGroupEnum.Juridical);
        }

        // Added only when physical persons were not asked for, so that physical entries with this
        // group name are left out while individual businessmen stay in.
        if (isOnlyIndividualBusinessmen && !isPhysical)
        {
          sql += " AND PersonGroupName <> 'ФЛ'";
        }

        if (inspectorate_Id.HasValue)
        {
          sql += string.Format(" AND Inspectorate_Id = {0}", inspectorate_Id);
        }
      }

      return _unitOfWork.BuildQueryString(sql);
    }

    /// <summary>
    /// Builds the same kind of query as GetQueryAllForSelectedPerson, with fewer columns. It
    /// returns from each branch with BuildQueryString, passing the group and inspectorate values as
    /// format arguments instead of appending them. The precedence is the Epgu flag first, then
    /// universal, then individual businessmen, then the presence of an inspectorate id.
    /// </summary>
    public string GetQueryAllForSelectedPersonOld(bool isOnlyIndividualBusinessmen, bool isPhysical, bool isJuridical, bool isEpgu, bool isUniversal, long? inspectorate_Id, bool returnedCount = false)
    {
      string sql = string.Empty;

      if (!returnedCount)
      {
        sql = "SELECT InspectorateCode,Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,Inspectorate_Id, BirthDate,IdentityDocument,IdentityDocumentNumber,IdentityDocumentType_Id,IdentityDocumentIssued,IdentityDocumentIssueDate FROM vwPersonCommon ";
      }
      else
      {
        sql = "SELECT COUNT(*) FROM vwPersonCommon";
      }

      if (isEpgu)
      {
        // Without an inspectorate id, the Epgu case filters only by activity and group. Both group
        // flags false gives string.Empty.
        if (!inspectorate_Id.HasValue)
        {
          if (isPhysical && isJuridical)
          {
            return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1");
          }
          if (isPhysical && !isJuridical)
          {
            return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1 AND PersonGroup_Id<>{0}", (long)PersonGroupEnum.Juridical);
          }
          if (!isPhysical && isJuridical)
          {
            return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1 AND PersonGroup_Id={0}", (long)PersonGroupEnum.Juridical);
          }
          return string.Empty;
        }
        if (isPhysical && isJuridical)
        {
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={0} AND IsActive = 1", inspectorate_Id);
        }
        if (isPhysical && !isJuridical)
        {
          // The placeholders are numbered out of argument order: {1} is the inspectorate and {0}
          // the juridical group id.
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={1} AND IsActive = 1 AND PersonGroup_Id<>{0}", (long)PersonGroupEnum.Juridical, inspectorate_Id);
        }
        if (!isPhysical && isJuridical)
        {
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={1} AND IsActive = 1 AND PersonGroup_Id={0}", (long)PersonGroupEnum.Juridical, inspectorate_Id);
        }
        return string.Empty;
      }
      // For universal users the inspectorate filter is optional. The 'ФЛ' exclusion is added
      // before the group choice, so it combines with whichever group clause follows.
      if (isUniversal)
      {
        string query = sql + " WHERE IsActive = 1";
        if (inspectorate_Id.HasValue)
        {
          query = query + string.Format(" AND Inspectorate_Id = {0}", inspectorate_Id);
        }

        if (isOnlyIndividualBusinessmen && !isPhysical)
        {
          query = query + " AND PersonGroupName <> 'ФЛ'";
        }
        if ((isPhysical || isOnlyIndividualBusinessmen) && isJuridical)
        {
          return _unitOfWork.BuildQueryString(query);
        }
        if ((isPhysical || isOnlyIndividualBusinessmen) && !isJuridical)
        {
          return _unitOfWork.BuildQueryString(query + " AND PersonGroup_Id<>{0}", (long)PersonGroupEnum.Juridical);
        }
        if (!(isPhysical || isOnlyIndividualBusinessmen) && isJuridical)
        {
          return _unitOfWork.BuildQueryString(query + " AND PersonGroup_Id={0}", (long)PersonGroupEnum.Juridical);
        }
        // This is reached only when isOnlyIndividualBusinessmen is true together with both group
        // flags false; because the earlier branches all test that flag first, the check never
        // succeeds.
        if (isOnlyIndividualBusinessmen)
        {
          return _unitOfWork.BuildQueryString(query);
        }
        return string.Empty;
      }
      // For non-universal users with individual businessmen selected, the inspectorate id is
      // passed as an argument even when it has no value.
      if (isOnlyIndividualBusinessmen)
      {
        if (isJuridical)
        {
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={0} AND IsActive = 1 AND PersonGroupName <> {1} ", inspectorate_Id, "ФЛ");
        }
        return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={2} AND IsActive = 1 AND PersonGroup_Id<>{0} AND PersonGroupName<>{1}", (long)PersonGroupEnum.Juridical, "ФЛ", inspectorate_Id);
      }
      if (inspectorate_Id.HasValue)
      {
        if (isPhysical && isJuridical)
        {
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={0} AND IsActive = 1", inspectorate_Id);
        }
        if (isPhysical && !isJuridical)
        {
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={1} AND IsActive = 1 AND PersonGroup_Id<>{0}", (long)PersonGroupEnum.Juridical, inspectorate_Id);
        }
        if (!isPhysical && isJuridical)
        {
          return _unitOfWork.BuildQueryString(sql + " WHERE Inspectorate_Id={1} AND IsActive = 1 AND PersonGroup_Id={0}", (long)PersonGroupEnum.Juridical, inspectorate_Id);
        }
        return string.Empty;
      }
      // This is reached only when isOnlyIndividualBusinessmen is false, because the branch above
      // already returned for true, so the clause never runs.
      if (isOnlyIndividualBusinessmen)
      {
        return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1 AND PersonGroup_Id<>{0} AND PersonGroupName<>{1}", (long)PersonGroupEnum.Juridical, "ФЛ");
      }
      if (isPhysical && isJuridical)
      {
        return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1");
      }
      if (isPhysical && !isJuridical)
      {
        return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1 AND PersonGroup_Id<>{0}", (long)PersonGroupEnum.Juridical);
      }
      if (!isPhysical && isJuridical)
      {
        return _unitOfWork.BuildQueryString(sql + " WHERE IsActive = 1 AND PersonGroup_Id={0}", (long)PersonGroupEnum.Juridical);
      }
      return string.Empty;
    }
	/// <summary>
	/// Returns every row of vwPerson with no activity or inspectorate filter.
	/// </summary>
	public override List<PersonView> GetAll()
    {
      return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPerson ").ToList();
    }

    /// <summary>
    /// The base lookup uses the full vwPerson view (query type 1).
    /// </summary>
    public override PersonView GetById(long Id)
    {
      return GetById(Id, 1);
    }

    /// <summary>
    /// The query type picks the view: 2 reads vwPersonLightFull, 1 reads vwPerson and any other
    /// value reads vwPersonLight. Single throws when the id is absent.
    /// </summary>
    public PersonView GetById(long Id, int queryType)
    {
      if (queryType == 2)
      {
        return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPersonLightFull WHERE Id = {0}", Id).Single();
      }
      else if (queryType == 1)
      {
        return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPerson WHERE Id = {0}", Id).Single();
      }
      else
      {
        return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPersonLight WHERE Id = {0}", Id).Single();
      }
    }

    /// <summary>
    /// Reads the column set of the person form from vwPerson; Single throws if the id is not found.
    /// </summary>
    public PersonView GetByIdForOperationPersonForm(long Id)
    {
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT City,Village,Region,RegionDistrict,Id,Inn,Email,PhoneNumber,Fax,Version,Note,IsActive,Number,FactualAdres,Inspectorate_Id,InspectorateCode,PersonGroup_Id,PhysicalPersonType_Id,Name,ActivityType_Id,Ogrn,Kpp,KppAdditional,Okopf,Address,Sex,BirthDate,Snils,DriverLicense,BirthPlace,Citizenship,PersonGroupName,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,HasNoGostax,IsDeprivation,IsInvalidDeprivation,IsLost,IsOverdue,IsNotValid,CreatedInspectorate_Id, UTMLimitationByFSSP, IsReceivership, ReceivershipRemovingDate, ReceivershipCause, OrganizationType FROM vwPerson WHERE Id = {0}", Id).Single();
    }

    /// <summary>
    /// Reads the lighter form variant from vwPersonLight, without the address parts and loss or
    /// expiry flags.
    /// </summary>
    public PersonView GetByIdForOperationPersonFormLightView(long Id)
    {
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Email,PhoneNumber,Fax,Version,Note,IsActive,Number,FactualAdres,Inspectorate_Id,InspectorateCode,PersonGroup_Id,Name,ActivityType_Id,Ogrn,Kpp,KppAdditional,Okopf,Address,Sex,BirthDate,Snils,Citizenship,PersonGroupName,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,HasNoGostax,IsDeprivation,IsInvalidDeprivation,CreatedInspectorate_Id, UTMLimitationByFSSP, IsReceivership, ReceivershipRemovingDate, ReceivershipCause FROM vwPersonLight WHERE Id = {0}", Id).Single();
    }

    /// <summary>
    /// Reads only the name, birth date, group and receivership fields needed by the guard control
    /// check.
    /// </summary>
    public PersonView GetForGuardControl(long Id)
    {
      return _unitOfWork.ExecuteQuery<PersonView>("select IsReceivership,ReceivershipRemovingDate,ReceivershipCause,Name,BirthDate,Inn,PersonGroupName,OrganizationType from vwPersonLight where id = {0}", Id).Single();
    }

    /// <summary>
    /// Finds the person through the charge's Person_Id and returns null when the charge has none. A
    /// missing charge or person makes Single throw, and the exception is rewrapped with
    /// errorMessage.
    /// </summary>
    public PersonView Get(IS.DaldeNia.Core.Data.GISGMPChargeView charge)
    {
      try
      {
      var personId = _unitOfWork.DbSet<GISGMPCharge>().Where(x => x.Id == charge.Id).Select(x => x.Person_Id).Single();
      if (personId.HasValue)
      {
        return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPersonLight WHERE Id = {0}", personId).Single();
      }

      return null;
      }
      catch (Exception ex)
      {
        throw new Exception(errorMessage, ex);
      }
    }

    /// <summary>
    /// Same lookup as the charge overload, through the payment's Person_Id.
    /// </summary>
    public PersonView Get(IS.DaldeNia.Core.Data.GISGMPPaymentView payment)
    {
      try
      {
      var personId = _unitOfWork.DbSet<GISGMPPayment>().Where(x => x.Id == payment.Id).Select(x => x.Person_Id).Single();
      if (personId.HasValue)
      {
        return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPersonLight WHERE Id = {0}", personId).Single();
      }

      return null;
      }
      catch (Exception ex)
      {
        throw new Exception(errorMessage, ex);
      }
    }

    /// <summary>
    /// Single throws if the id is missing from vwPersonCommon.
    /// </summary>
    public PersonView GetByIdFromPersonCommon(long Id)
    {
      return _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPersonCommon WHERE Id = {0}", Id).Single();
    }

    /// <summary>
    /// Returns the row with the highest Version among all rows sharing the number; for example,
    /// versions 1, 3 and 2 give the row with version 3. On equal versions the first row read is
    /// kept, and First throws when no row has the number.
    /// </summary>
    public PersonView GetByPersonNumberFromPersonCommon(long personNumber)
    {
      var pers = _unitOfWork.ExecuteQuery<PersonView>("SELECT * FROM vwPersonCommon WHERE Number = {0}", personNumber).ToList();
      var tempPersonView = pers.First();
      foreach (var item in pers)
      {
        if (tempPersonView.Version < item.Version)
          tempPersonView = item;

      }

      return tempPersonView;
    }

    /// <summary>
    /// Same query as GetByIdFromPersonCommon, materialised as PersonCommonView.
    /// </summary>
    public PersonCommonView GetCommonByIdFromPersonCommon(long Id)
    {
      return _unitOfWork.ExecuteQuery<PersonCommonView>("SELECT * FROM vwPersonCommon WHERE Id = {0}", Id).Single();
    }

    /// <summary>
    /// Wraps query s in a ROW_NUMBER window ordered by sort and then Id, with Id breaking ties so
    /// that page boundaries stay stable. The window is 1-based, so start=20 and limit=10 select
    /// rows 21 through 30. Because s is inserted as a format argument, its own {n} placeholders
    /// survive for the later ExecuteQuery call, while sort becomes part of the format text itself.
    /// </summary>
    public static string GetPaging(string s, int start, int limit, string sort)
    {
      return String.Format(@"select * from (select row_number() over(order by " + sort + ", Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by " + sort, s, start + 1, start + limit, sort);
    }

    /// <summary>
    /// Numbers the rows by sort but orders the returned page by totalSort, so a page is chosen by
    /// one order and displayed in another.
    /// </summary>
    public static string GetPaging(string s, int start, int limit, string sort, string totalSort)
    {
      return String.Format(@"select * from (select row_number() over(order by " + sort + ", Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by " + totalSort, s, start + 1, start + limit, sort, totalSort);
    }

    /// <summary>
    /// Returns null with a count of 0 when there is no current inspectorate. Otherwise it runs the
    /// same filtered text twice, once wrapped in COUNT(*) for the total and once paged for the
    /// rows. Both calls pass the same six arguments, so {0} to {4} match the base query, and the
    /// search fragment may refer to index 5, the current inspectorate id.
    /// </summary>
    public List<PersonView> GetWithPaging(bool onlyActive, bool? isPhysical, bool? isJuridical, long? activityType, string inn, string ogrn, string name, long? Inspectorate_Id, int start, int limit, string sort, out int count, string search = "")
    {
      if (Current.Inspectorate == null)
      {
        count = 0;
        return null;
      }
      // Asking for both groups is turned into no group filter. With both flags null, clauses {1}
      // and {2} become true for every row.
      if (isJuridical.HasValue && isPhysical.HasValue && isJuridical.Value && isPhysical.Value)
      {
        isJuridical = null;
        isPhysical = null;
      }
      // A false or null flag makes its clause true. onlyActive=false drops the IsActive check, and
      // a null inspectorate or activity type drops that filter.
      string query = @"SELECT Id, InspectorateCode, Number, Version, PersonGroupName, Name, Address, Inn, Ogrn, Kpp, RegisteredCarCount,
                ArchivedCarCount, IsDeprivation,  PhoneNumber, IsActive, Note, PersonGroup_Id, ActivityType_Id, Inspectorate_Id 
                FROM vwPerson WHERE ({0} = 0 OR IsActive = 1) AND ({1} IS NULL OR {1} = 0 OR PersonGroup_Id = 1) AND ({2} IS NULL OR {2} = 0 OR PersonGroup_Id = 2) AND ({3} IS NULL OR Inspectorate_Id={3})
                AND ({4} IS NULL OR ActivityType_Id={4})";
      // search is appended verbatim, so it must start with its own " AND" and may use the same
      // placeholders as the base query.
      if (!string.IsNullOrWhiteSpace(search))
      {
        query += search;
      }
      if (!string.IsNullOrWhiteSpace(inn))
      {
        // Single quotes are doubled so that the value stays inside the LIKE literal; it is matched
        // as a substring.
        query = query + " AND INN like '%" + inn.Replace("'", "''") + "%'";
      }
      if (!string.IsNullOrWhiteSpace(ogrn))
      {
        query = query + " AND OGRN like '%" + ogrn.Replace("'", "''") + "%'";
      }
      if (!string.IsNullOrWhiteSpace(name))
      {
        query = query + " AND Name like '%" + name.Replace("'", "''") + "%'";
      }

      count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + query + ") t", onlyActive, isPhysical, isJuridical, Inspectorate_Id, activityType, Current.Inspectorate_Id).First();

      return _unitOfWork.ExecuteQuery<PersonView>(GetPaging(query, start, limit, sort), onlyActive, isPhysical, isJuridical, Inspectorate_Id, activityType, Current.Inspectorate_Id).ToList();
    }

    /// <summary>
    /// Формирование запроса в Person листорму
    /// </summary>
    /// <param name="inn"></param>
    /// <param name="ogrn"></param>
    /// <param name="name"></param>
    /// <param name="queryType"></param>
    /// <returns></returns>
    protected string GetPersonViewQueryWithPaging(string inn, string ogrn, string name, int queryType, string search, List<long> selectedIds, long? createdId)
    {
      // Builds paged-list SQL whose column list and view depend on the query type: 0 reads
      // vwPersonLight, 1 reads vwPerson and any other value reads vwPersonLightFull. Each column
      // string starts with a space and ends with its FROM clause, so it can follow the IsChecked
      // column directly.
      string sqlColumnString = "";

      if (queryType == 0)
      {
        sqlColumnString =
          @" BirthDate,Id, InspectorateCode, Number, Version, PersonGroupName, Name, Address, Inn, Ogrn, Kpp, RegisteredCarCount, HasNoGostax,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,Snils,Sex,
                ArchivedCarCount,  PhoneNumber, IsActive, Note, PersonGroup_Id, ActivityType_Id, Inspectorate_Id, InspectorateName, CreatedInspectorate_Id, OkatoCode, IsLiquidated, IsReceivership, ReceivershipRemovingDate, ReceivershipCause, UTMLimitationByFSSP, IdentityDocumentType_Id
                FROM vwPersonLight";
      }
      else if (queryType == 1)
      {
        sqlColumnString =
          @" BirthDate,Id, InspectorateCode, Number, Version, PersonGroupName, Name, Address, District, Inn, Ogrn, Kpp, RegisteredCarCount,
                ArchivedCarCount, RegisteredAttractionCount, ArchivedAttractionCount, TempRegistrationCount, CertificateSerieNumber, TempCertificateSerieNumber, HasNoGostax,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,Snils,Sex,
                TimeResolutionSerieNumber, IsInConstraint, IsDeprivation, IsInMortgage, IsInLeasing, PhoneNumber, IsActive, Note, PersonGroup_Id, ActivityType_Id, Inspectorate_Id, InspectorateName, CreatedInspectorate_Id, OkatoCode, IsLiquidated, ZipCode, Region, RegionCode, RegionDistrict, City, CityDistrict, Village, Street, HouseNumber, Building, ApartmentNumber, IsReceivership, ReceivershipRemovingDate, ReceivershipCause, UTMLimitationByFSSP, IdentityDocumentType_Id, GuardControl
                FROM vwPerson";
      }
      else
      {
        sqlColumnString =
          @" BirthDate,Id, InspectorateCode, Number, Version, PersonGroupName, Name, Address, Inn, Ogrn, Kpp, RegisteredCarCount, HasNoGostax,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,Snils,Sex,
                ArchivedCarCount, IsDeprivation,  PhoneNumber, IsActive, Note, PersonGroup_Id, ActivityType_Id, Inspectorate_Id, CreatedInspectorate_Id,Email,Fax,Citizenship,SexLabel,CreatedInspectorateCode,RuralSettlement,FactualAdres,Birthplace,EmpoweredFullName,EmpoweredIdentityDocument,EmpoweredIdentityDocumentIssueDate,EmpoweredIdentityDocumentIssued,RegistrationPlace,RegistrationDate,EmpoweredAuthorityDocumentNumber,EmpoweredAuthorityDocumentType,EmpoweredAuthorityDocumentBeginDate,EmpoweredAuthorityDocumentEndDate, OkatoCode, IsLiquidated, IsReceivership, ReceivershipRemovingDate, ReceivershipCause, UTMLimitationByFSSP, IdentityDocumentType_Id 
                FROM vwPersonLightFull";
      }

      string query;
      // With no selection, every row gets IsChecked = 0, and the outer WHERE 1 = 1 lets every
      // later filter start with AND.
      if (selectedIds == null || selectedIds.Count == 0)
      {
        query = "SELECT * FROM ( SELECT CAST(0 AS BIT) AS IsChecked," + sqlColumnString + ") t WHERE 1 = 1 ";
      }
      else
      {
        // With ids, a UNION marks selected rows 1 and the rest 0. For example, ids 4 and 9 produce
        // "Id IN(4,9)" on the first half and "Id NOT IN(4,9)" on the second, so each row appears
        // exactly once.
        var selectedIdsString = string.Join(",", selectedIds);

        query =
          "SELECT * FROM (" +
          "SELECT CAST(1 AS BIT) AS IsChecked," + sqlColumnString +
          " WHERE Id IN(" + selectedIdsString + ")" +
          "UNION " +
          "SELECT CAST(0 AS BIT) AS IsChecked," + sqlColumnString +
          " WHERE Id NOT IN(" + selectedIdsString + ")" +
          ") t" +
          " WHERE 1 = 1 ";
      }
      // Placeholders {0} to {3} are filled by the caller in the order onlyActive, personsGroup,
      // inspectorate, activity type. A null value turns its clause off.
      query += " AND ({0} = 0 OR IsActive = 1) AND ({1} IS NULL OR PersonGroup_Id = {1}) AND ({2} IS NULL OR Inspectorate_Id={2}) AND ({3} IS NULL OR ActivityType_Id={3})";

      // This condition is formatted on its own fragment, so it does not disturb the {0} to {3}
      // placeholders already in the query.
      if (createdId.HasValue)
      {
        query += string.Format(" AND Id <> {0}", createdId);
      }
      if (!String.IsNullOrWhiteSpace(search))
      {
        query += search;
      }
      if (!string.IsNullOrWhiteSpace(inn))
      {
        query = query + " AND INN like '%" + inn.Replace("'", "''") + "%'";
      }
      if (!string.IsNullOrWhiteSpace(ogrn))
      {
        query = query + " AND OGRN like '%" + ogrn.Replace("'", "''") + "%'";
      }
      if (!string.IsNullOrWhiteSpace(name))
      {
        query = query + " AND Name like '%" + name.Replace("'", "''") + "%'";
      }

      return query;
    }

    /// <summary>
    /// Without either a passed or a current inspectorate, it returns null and a count of 0. It runs
    /// the built query once for the total and once through GetPaging. The explicit
    /// currentInspectorate takes precedence over Current for the fifth argument, which is index 4
    /// and is available to the search fragment.
    /// </summary>
    public List<PersonView> GetWithPaging(bool onlyActive, int? personsGroup, long? activityType, string inn, string ogrn, string name, long? Inspectorate_Id, int queryType, int start, int limit, string sort, out int count, List<long> selectedIds, string search = "", Platform.Core.Data.Inspectorate currentInspectorate = null)
    {
      if (currentInspectorate == null && Current.Inspectorate == null)
      {
        count = 0;
        return null;
      }

      string query = GetPersonViewQueryWithPaging(inn, ogrn, name, queryType, search, selectedIds, null);

      count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + query + ") t", onlyActive, personsGroup, Inspectorate_Id, activityType, currentInspectorate != null ? currentInspectorate.Id : Current.Inspectorate_Id).First();

      return _unitOfWork.ExecuteQuery<PersonView>(GetPaging(query, start, limit, sort), onlyActive, personsGroup, Inspectorate_Id, activityType, currentInspectorate != null ? currentInspectorate.Id : Current.Inspectorate_Id).ToList();
    }

    /// <summary>
    /// Writes a log entry naming the inspectorate ("all" when null) before the query.
    /// onlyActive=false returns inactive rows as well.
    /// </summary>
    public List<PersonView> Get(bool onlyActive, long? Inspectorate_Id)
    {
      Platform.DAL.Common.LogSelectDAO.WriteLog(LogReportConsts.Person, String.Format("Инспекция: {0}", Inspectorate_Id == null ? "Все" : Inspectorate_Id.ToString()));
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT * FROM vwPerson WHERE ({0} = 0 OR IsActive = 1) AND ({1} IS NULL OR Inspectorate_Id={1})", onlyActive, Inspectorate_Id).ToList();
    }

    /// <summary>
    /// Deletion goes through PersonDAO by id rather than through the view.
    /// </summary>
    public override void DeleteAndCommit(PersonView entity)
    {
      new PersonDAO(_unitOfWork).DeleteAndCommit(entity.Id);
    }

    /// <summary>
    /// Выборка из БД по номеру дела
    /// </summary>
    /// <param name="personNumber"> Номер дела </param>
    /// <returns></returns>
    public List<PersonView> GetByPersonNumber(long personNumber)
    {
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT * FROM vwPerson WHERE Number = {0}", personNumber).ToList();
    }

    /// <summary>
    /// Loads every version sharing the person's number, which needs the row to exist in vwPerson
    /// and to have a Number. It refuses the change if any version has linked records that depend on
    /// the current group, then runs the stored procedure for the given id. The first linked record
    /// found ends the method with an exception before anything is changed.
    /// </summary>
    public bool ChangePersonGroup(long idPerson, bool isPhysical)
    {
      bool res = false;
      var persons = GetByPersonNumber(GetById(idPerson).Number.Value);
      foreach (var pers in persons)
      {
        // Moving a record counts as blocked when a version exists as a PhysicalPerson and has
        // certificates, education documents, violations, presentments or prescriptions.
        // Presentments and prescriptions count whether the person is the subject or the official.
        if (isPhysical)
        {
          if (_unitOfWork.DbSet<PhysicalPerson>().SingleOrDefault(x => x.Id == pers.Id) != null)
          {
            if (_unitOfWork.DbSet<CommonCertificateOperation>().FirstOrDefault(x => x.Person_Id == pers.Id) != null)
              throw new ApplicationException("Запрещено изменять группу физ.лица, у которого имеются удостоверения.  ");

            if (_unitOfWork.DbSet<EducationDocument>().FirstOrDefault(x => x.PhysicalPerson_Id == pers.Id) != null)
              throw new ApplicationException("Запрещено изменять группу физ.лица, у которого имеются документы об обучении.  ");

            if (_unitOfWork.DbSet<AdministrativeViolation>().FirstOrDefault(x => x.Person_Id == pers.Id) != null)
              throw new ApplicationException("Запрещено изменять группу физ.лица, у которого имеются адм. правонарушения.  ");

            if (_unitOfWork.DbSet<Presentment>().FirstOrDefault(x => (x.Person_Id == pers.Id || x.OfficialPerson_Id == pers.Id)) != null)
              throw new ApplicationException("Запрещено изменять группу физ.лица, у которого имеются представления.");

            if (_unitOfWork.DbSet<AdministrativePrescription>().FirstOrDefault(x => (x.Person_Id == pers.Id || x.OfficialPerson_Id == pers.Id)) != null)
              throw new ApplicationException("Запрещено изменять группу физ.лица, у которого имеются предписания.");
          }
        }
        else
        {
          // In the other direction, only administrative violations block the change.
          if (_unitOfWork.DbSet<AdministrativeViolation>().FirstOrDefault(x => x.Person_Id == pers.Id) != null)
            throw new ApplicationException("Запрещено изменять группу  юр.лица, у которого имеюся адм. правонарушения.  ");
        }

      }

      try
      {
        var queryString = "exec spChangePeronGroup @Person_Id = {0}";
        // ToList runs the call, and its result is discarded. Any failure is rethrown with its full
        // message appended, and the method returns true only after the call completes.
        _unitOfWork.ExecuteQuery<PersonView>(queryString, idPerson, isPhysical).ToList();
        res = true;
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Ошибка при смене группы!" + ExceptionHelper.GetFullMessage(ex));
      }
      return res;
    }
    /// <summary>
    /// Установка нового номера
    /// </summary>
    /// <param name="id"></param>
    /// <param name="number"></param>
    /// <param name="version"></param>
    public void ChangePersonNumberVersion(long id, long number, int version, bool? isActive)
    {
      try
      {
        // The row is updated directly in PersonSet, and isActive may be null. ToList runs the
        // statement, and its result is discarded.
        _unitOfWork.ExecuteQuery<PersonView>(@"UPDATE PersonSet SET Number = {0}, Version = {1}, IsActive = {2} WHERE Id = {3}", number, version, isActive, id).ToList();
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Ошибка при присвоении нового номера дела!" + ExceptionHelper.GetFullMessage(ex));
      }
    }

    /// <summary>
    /// Пересчет вторичщого статуса
    /// </summary>
    /// <param name="id"></param>
    public void ChangePersonCarStatistics(long id)
    {
      // Runs the statement built by ChangePersonCarStatisticsQuery and rewraps any failure,
      // keeping it as the inner exception.
      try
      {
        _unitOfWork.ExecuteQuery<PersonView>(ChangePersonCarStatisticsQuery(id)).ToList();
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка в методе ChangePersonCarStatistics; ", ex);
      }
    }

    protected string ChangePersonCarStatisticsQuery(long id)
    {
      // The update assigns Number to itself, so the row is written without any column value
      // changing.
      return _unitOfWork.BuildQueryString(@"UPDATE PersonSet SET Number = Number WHERE Id = {0}", id);
    }
    
    /// <summary>
    /// Builds the search SQL and its argument array together, so each placeholder index equals the
    /// array length at the moment the condition is added. {0} and {1} are always the active flag
    /// and the excluded group name.
    /// </summary>
    public string GetPersonByFIOAndBirthdateQuery(string firstname, string surname, DateTime? birthdate, string physicalInn, long? inspectorate_id, out object[] listParam)
    {
      try
      {


      string query = @"SELECT Id,Inn,Version,Number,Surname,Firstname, Middlename, Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,BirthDate,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,Inspectorate_Id,InspectorateCode,HasNoGostax,District,PhoneNumber,Email FROM vwPersonCommon WHERE IsActive={0} AND PersonGroupName<>{1}";
      listParam = new object[0].Concat(new object[] { true, "ЮЛ" }).ToArray();


      //Добавляется условие на ИНН
      if (!string.IsNullOrWhiteSpace(physicalInn))
      {
        // With an INN, the name and birth date are ignored; for example, the INN gets {2} and an
        // inspectorate then gets {3}.
        query += @" AND Inn={" + listParam.Length + "}";

        listParam = listParam.Concat(new object[] { physicalInn }).ToArray();
      }
      //если нет ИНН, ищем по фамилии, имени и отчеству
      else
      {
        // Without an INN, first name and surname take {2} and {3}, a birth date takes {4}, and an
        // inspectorate takes the next free index, {4} or {5}.
        query += @" AND Firstname={" + listParam.Length + "} AND Surname={" + (listParam.Length + 1) + "}";
        listParam = listParam.Concat(new object[] { firstname, surname }).ToArray();

        if (birthdate != null)
        {
          query += @" AND Birthdate={" + listParam.Length + "}";
          listParam = listParam.Concat(new object[] { birthdate }).ToArray();
        }
      }

      if (inspectorate_id != null)
      {
        query += @" AND Inspectorate_Id={" + listParam.Length + "}";
        listParam = listParam.Concat(new object[] { inspectorate_id }).ToArray();
      }

      return query;
      }
      catch (Exception ex)
      {
        // The rethrown exception carries only the message text, not the original as an inner
        // exception.
        throw new Exception("Ошибка при вызове метода GetPersonByFIOAndBirthdateQuery. " + ExceptionHelper.GetFullMessage(ex));
      }

    }

    /// <summary>
    /// The inspectorate id is always passed here, so results are limited to that inspectorate.
    /// </summary>
    public List<PersonView> GetPersonByFIOAndBirthdate(string firstname, string surname, DateTime? birthdate, string physicalInn, long inspectorate_id)
    {
      try
      {
        object[] listParam;

        return _unitOfWork.ExecuteQuery<PersonView>(GetPersonByFIOAndBirthdateQuery(firstname, surname, birthdate, physicalInn, inspectorate_id, out listParam), listParam).ToList();
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка при вызове метода GetPersonByFIOAndBirthdate. " + ExceptionHelper.GetFullMessage(ex));
      }

    }

    public List<PersonView> GetPersonByFIOAndBirthdateAllInspectorates(string firstname, string surname, DateTime? birthdate, string physicalInn)
    {
      try
      {
        object[] listParam;

        // Passing null leaves out the inspectorate condition, so matches come from every
        // inspectorate.
        return _unitOfWork.ExecuteQuery<PersonView>(GetPersonByFIOAndBirthdateQuery(firstname, surname, birthdate, physicalInn, null, out listParam), listParam).ToList();
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка при вызове метода GetPersonByFIOAndBirthdateAllInspectorates. " + ExceptionHelper.GetFullMessage(ex));
      }

    }

    /// <summary>
    /// Matches the first name, surname and patronymic exactly, with the birth date only when given.
    /// Juridical persons are excluded, and versions are ordered newest first within each name.
    /// </summary>
    public List<PersonView> GetPersonByFIOAndBirthdateAllInspectorates(string firstname, string surname, string patronomyc, DateTime? birthdate)
    {
      if (birthdate != null)
      {
        return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Version,Number,Name,Inspectorate_Id,Ogrn,PersonGroupName,Address,PersonGroup_Id,HasNoGostax FROM vwPersonCommon WHERE Firstname={0} AND Surname={1} AND Middlename = {2} AND Birthdate={3} AND IsActive={4} AND PersonGroup_Id<>{5} ORDER BY name, Version DESC", firstname, surname, patronomyc, birthdate, true, (long)PersonGroupEnum.Juridical).ToList();
      }
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Version,Number,Name,Inspectorate_Id,Ogrn,PersonGroupName,Address,PersonGroup_Id,HasNoGostax FROM vwPersonCommon WHERE Firstname={0} AND Surname={1} AND Middlename = {2} AND IsActive={3} AND PersonGroup_Id<>{4} ORDER BY name, Version DESC", firstname, surname, patronomyc, true, (long)PersonGroupEnum.Juridical).ToList();
    }
    
    /// <summary>
    /// Looks up active non-juridical persons in one inspectorate by document type code and exact
    /// number.
    /// </summary>
    public List<PersonView> GetPersonByIdentityDocument(int identityDocumentTypeCode, string number, long inspectorate_id)
    {
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,HasNoGostax,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,InspectorateCode,Inspectorate_Id,BirthDate, District,PhoneNumber,Email FROM vwPersonCommon WHERE IdentityDocumentTypeCode={0} AND IdentityDocumentNumber={1} AND IsActive={2} AND Inspectorate_Id={3} AND PersonGroup_Id<>{4} ORDER BY name, Version DESC", identityDocumentTypeCode, number, true, inspectorate_id, (long)PersonGroupEnum.Juridical).ToList();
    }

    public List<PersonView> GetPersonByIdentityDocumentAllInspectorates(int identityDocumentTypeCode, string number)
    {
      // The number also matches when the stored number with its spaces removed equals it; for
      // example, stored "12 34 567" matches "1234567".
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,HasNoGostax,IdentityDocument,IdentityDocumentIssued,IdentityDocumentIssueDate,InspectorateCode,Inspectorate_Id,BirthDate,District,PhoneNumber,Email FROM vwPersonCommon WHERE IdentityDocumentTypeCode={0} AND (IdentityDocumentNumber={1} OR REPLACE(IdentityDocumentNumber, ' ', '') = {1}) AND IsActive={2} AND PersonGroup_Id<>{3} ORDER BY name, Version DESC", identityDocumentTypeCode, number, true, (long)PersonGroupEnum.Juridical).ToList();
    }

    public List<PersonView> GetPersonByINN(string iNN, long inspectorate_id)
    {
      // Unlike the document lookups, this keeps only juridical persons, active ones in the given
      // inspectorate.
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,InspectorateCode,Inspectorate_Id,HasNoGostax,PhoneNumber,Email FROM vwPersonCommon WHERE Inn={0} AND IsActive={1} AND Inspectorate_Id={2} AND PersonGroup_Id={3} ORDER BY name, Version DESC", iNN, true, inspectorate_id, (long)PersonGroupEnum.Juridical).ToList();
    }

    public List<PersonView> GetPersonByINNAllInspectorates(string iNN)
    {
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT Id,Inn,Version,Number,Name,Ogrn,PersonGroupName,Address,PersonGroup_Id,InspectorateCode,Inspectorate_Id,HasNoGostax,PhoneNumber,Email FROM vwPersonCommon WHERE Inn={0} AND IsActive={1} AND PersonGroup_Id={2} ORDER BY name, Version DESC", iNN, true, (long)PersonGroupEnum.Juridical).ToList();
    }

    /// <summary>
    /// Возвращает Person_Id по идентификатору машины
    /// </summary>
    /// <param name="car_Id"></param>
    /// <returns></returns>
    public long? GetPersonIdByCar_Id(long car_Id, long inspectorate_id)
    {
      // FirstOrDefault gives null when the car is not found in that inspectorate.
      return _unitOfWork.ExecuteQuery<long?>(@"SELECT Person_Id FROM vwCar Where Car_Id ={0} AND Inspectorate_Id={1}", car_Id, inspectorate_id).FirstOrDefault();
    }


    /// <summary>
    /// Метод возвращает все записи из вьюшки vwPersonLightFull, которые привязаны к указанной инспекции
    /// </summary>
    /// <param name="inspectorateId">идентификатор инспекции</param>
    /// <returns></returns>
    public List<PersonView> GetAllByInspectorate(long inspectorateId)
    {
      // Returns rows of every activity state for the inspectorate.
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT * FROM vwPersonLightFull WHERE Inspectorate_Id = {0}", inspectorateId).ToList();
    }

    public List<PersonView> GetAllLight()
    {
      return _unitOfWork.ExecuteQuery<PersonView>(@"SELECT * FROM vwPersonLightFull ").ToList();
    }


    public PersonView GetPersonByCertificate(string certificateSerieNumber)
    {
      // TOP 1 yields at most one row, so SingleOrDefault does not throw on duplicate certificate
      // numbers; it returns null when none match.
      return _unitOfWork.ExecuteQuery<PersonView>("select top 1 * from vwPerson where CertificateSerieNumber = {0}", certificateSerieNumber).SingleOrDefault();
    }

    /// <summary>
    /// Метод возвращает группу по лицу
    /// </summary>
    /// <param name="personId">Идентификатор лица</param>
    /// <returns>0 - если не установлена, 1 - физ, 2 - юр</returns>
    public int GetPersonGroup(long personId)
    {
      // A missing row and a null group id both produce 0.
      var personGroup = _unitOfWork.ExecuteQuery<long?>("SELECT PersonGroup_Id FROM vwPersonCommon WHERE Id = {0}", personId).FirstOrDefault();
      if (!personGroup.HasValue)
      {
        return 0;
      }
      return (int)personGroup.Value;
    }
    
    public List<FoundPersonView> GetFoundPerson(string newName)
    {
      // Compares newName with the stored name after removing spaces, #, _, -, parentheses, *,
      // double and single quotes and converting to upper case. The caller must pass a value
      // normalised the same way; for example, "Ivanov (I)" is compared as "IVANOVI". Passing null
      // for {1} makes ISNULL fall back to the column itself, so no inspectorate is singled out.
      return _unitOfWork.ExecuteQuery<FoundPersonView>(@"Select Id, NameNew, BirthDate from (
                            Select
                            id,UPPER(
                            REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(Name,' ',''),'#',''),'_',''),'-',''),')',''),'(',''),'*',''),'""',''),'''','')) as NameNew,
                            BirthDate
                            from vwPersonCommon where Inspectorate_Id=ISNULL({1},Inspectorate_Id)) p
                            where p.NameNew={0}", newName, null).ToList();
    }
    #endregion
  }
}
