/*
 * Person view queries used by lookups and lists. They search by name and birth date, identity
 * document, INN or car, each in a per-inspectorate and an all-inspectorates form. Other methods
 * fetch single records and summaries, and return paged lists with a total count.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.NSI.Person.Views;

namespace IS.DaldeNia.DAL.NSI    
{
    public interface IPersonViewDAO
    {
        bool ChangePersonGroup(long id, bool isPhysical);

        void DeleteAndCommit(PersonView entity);

        PersonView Get(GISGMPChargeView charge);

        List<PersonView> Get(bool onlyActive, long? Inspectorate_Id);

        List<PersonView> GetAll();

        List<PersonView> GetAllByInspectorate(long inspectorateId);

        List<PersonView> GetAllForSelectedPerson(bool isOnlyIndividualBusinessmen, bool isPhysical, bool isJuridical, bool isEpgu, long? inspectorateId);

        List<PersonView> GetAllLight();

        PersonView GetById(long Id);

        /// <summary>
        /// Overload that takes a queryType integer in addition to the id.
        /// </summary>
        PersonView GetById(long Id, int queryType);

        PersonView GetByIdForOperationPersonForm(long Id);

        PersonView GetByIdFromPersonCommon(long Id);

        PersonCommonView GetCommonByIdFromPersonCommon(long Id);

        /// <summary>
        /// The per-inspectorate form takes birthdate before IPName.
        /// </summary>
        List<PersonView> GetPersonByFIOAndBirthdate(string firstname, string surname, DateTime? birthdate, string IPName, long inspectorate_id);

        /// <summary>
        /// The parameter order differs from the per-inspectorate form: IPName comes before
        /// birthdate here, so callers passing arguments by position must follow this order.
        /// </summary>
        List<PersonView> GetPersonByFIOAndBirthdateAllInspectorates(string firstname, string surname, string IPName, DateTime? birthdate);

        List<PersonView> GetPersonByIdentityDocument(int identityDocumentTypeCode, string number, long inspectorate_id);

        List<PersonView> GetPersonByIdentityDocumentAllInspectorates(int identityDocumentTypeCode, string number);

        List<PersonView> GetPersonByINN(string iNN, long inspectorate_id);

        List<PersonView> GetPersonByINNAllInspectorates(string iNN);

        long? GetPersonIdByCar_Id(long car_Id, long inspectorate_id);

        /// <summary>
        /// Returns a summary for a person number as of the given date.
        /// </summary>
        PersonSummuryView GetSummury(long personNumber, DateTime date);

        /// <summary>
        /// start and limit choose the page, sort and search shape it, and count returns the total
        /// number of matches through the out parameter.
        /// </summary>
        List<PersonView> GetWithPaging(bool onlyActive, bool? isPhysical, bool? isJuridical, long? activityType, string inn, string ogrn, string name, long? Inspectorate_Id, int start, int limit, string sort, out int count, string search);

        /// <summary>
        /// This overload takes the person group as a nullable int and adds queryType, a list of
        /// selected ids and the current inspectorate.
        /// </summary>
        List<PersonView> GetWithPaging(bool onlyActive, int? personsGroup, long? activityType, string inn, string ogrn, string name, long? Inspectorate_Id, int queryType, int start, int limit, string sort, out int count, List<long> selectedIds, string search, Platform.Core.Data.Inspectorate currentInspectorate);
        PersonView GetByPersonNumberFromPersonCommon(long personNumber);
    }
}
