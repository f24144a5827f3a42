/*
 * Stores and reads cached analytical-panel rows, and runs raw SQL against database table-valued
 * functions that return the panel's statistics. The cache side uses the inherited DbSet and unit
 * of work. Save adds each row and then commits once, while DeleteAll clears the whole table with
 * one SQL statement and then saves. Every statistics method builds a query string with {0}, {1}…
 * placeholders, passes the values as separate arguments in the same order to
 * _unitOfWork.ExecuteQuery, and turns the result into a list with ToList. The public
 * GetOffendersAndSums is the one composite method: it calls its private overload 66 times with
 * fixed arguments and joins the results in call order.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Data access for the analytical panel. DataForAnalyticalPanel is the entity type handled by
    /// the inherited Add and DbSet, and the other methods return their own row types read through
    /// raw queries. Neither _unitOfWork nor DbSet is declared in this class, so both come from
    /// AbstractDAO.
    /// </summary>
    public class AnalyticalPanelDAO : AbstractDAO<DataForAnalyticalPanel>
    {
        /// <summary>
        /// The unit of work goes to the base class, and every method here runs its commands and
        /// queries through it, so all calls on one instance share that context.
        /// </summary>
        public AnalyticalPanelDAO(UnitOfWorkBase context) : base(context) { }
        /// <summary>
        /// Сохранение страниц в БД
        /// </summary>
        /// <param name="data">Кэшируемые данные</param>
        public void Save(List<DataForAnalyticalPanel> data)
        {
            // Each row is only handed to the base Add here; nothing reaches the database until the
            // single save after the loop. A null list throws at the foreach before anything is
            // added. An empty list adds nothing, but the save still runs.
            foreach (var i in data)
            {
                Add(i);
            }
            // One commit for the whole batch, after every Add, so the rows are written in a single
            // save call instead of one call per row.
            _unitOfWork.SaveChangesWithoutCheck();
        }

        /// <summary>
        /// Удалить все страницы из БД. Вызов при обновлении АП.
        /// </summary>
        public void DeleteAll()
        {
            // A set-based delete of every row in the table, with no filter, run as a command
            // instead of loading and removing entities one at a time through DbSet.
            _unitOfWork.ExecuteCommand(@"DELETE FROM DataForAnalyticalPanelSet");
            // Runs after the delete command, so any changes already pending in this unit of work
            // are committed at the same point.
            _unitOfWork.SaveChangesWithoutCheck();
        }

        /// <summary>
        /// Получение всех данных страницы из БД
        /// </summary>
        /// <param name="category">Категория</param>
        /// <returns>Возвращает кэшируемые данные.</returns>
        public List<DataForAnalyticalPanel> GetCacheDataByCategory(string category)
        {
            // Exact match on Section. With no matching rows the result is an empty list, never
            // null.
            return DbSet.Where(x => x.Section == category).ToList();
        }

        /// <summary>
        /// Получение списка для кэширования из третьего окна по типу информации, которая будет получаться
        /// </summary>
        /// <param name="typeOfValue">Тип строки для кэширования.</param>
        /// <returns>Строки для кэширования</returns>
        public List<DataForAnalyticalPanel> GetCacheDataByTypeOfValue(string typeOfValue)
        {
            // Same pattern as GetCacheDataByCategory, but filtered on TypeOfValue. Rows whose
            // TypeOfValue differs in any character are not returned.
            return DbSet.Where(x => x.TypeOfValue == typeOfValue).ToList();
        }


        /// <summary>
        /// Получение данных для "Учет ТС и владельцев ТС"
        /// </summary>
        /// <returns>Строки для 1 таблицы и записи в кэш.</returns>
        public List<APAccountingByGroups> GetAccountingCarsAndOwnersByGroups(long? inspectorateId, DateTime operationDate)
        {
            // Returns every row of the function unchanged. GetCarsAndEnterprisesInApk reads the
            // same function with the same two arguments and aggregates it.
            return _unitOfWork.ExecuteQuery<APAccountingByGroups>("SELECT * FROM dbo.fnPanelAccountingCarsAndOwnersByGroups ({0}, {1})", inspectorateId, operationDate).ToList();
        }

        /// <summary>
        /// Gives one row per Inspectorate_Id. Each row aggregates the rows that
        /// fnPanelAccountingCarsAndOwnersByGroups returns for the given inspectorate and date.
        /// </summary>
        public List<APCarsAndEnterprisesAPK> GetCarsAndEnterprisesInApk(long? inspectorateId, DateTime operationDate)
        {
            // The vehicle columns sum TotalCount, and CarsApkCount keeps only the rows with
            // ActivityType_Id = 6. The enterprise columns count rows (1 per row), not vehicles.
            // Example for one inspectorate with rows (ActivityType 6, PersonGroup 2, TotalCount
            // 5), (6, 1, 3) and (1, 2, 4): CarsApkCount = 8, TotalCarsCount = 12,
            // EnterprisesApkCount = 1, EnterprisesTotalCount = 2. Two rows for the same owner
            // would be counted twice.
            return _unitOfWork.ExecuteQuery<APCarsAndEnterprisesAPK>(@"SELECT Inspectorate_Id, SUM(CASE WHEN ActivityType_Id = 6 THEN TotalCount ELSE 0 END) AS CarsApkCount,
                SUM(TotalCount) AS TotalCarsCount, SUM(CASE WHEN PersonGroup_Id = 2 AND ActivityType_Id = 6 THEN 1 ELSE 0 END) AS EnterprisesApkCount,
                SUM(CASE WHEN PersonGroup_Id = 2 THEN 1 ELSE 0 END) AS EnterprisesTotalCount FROM dbo.fnPanelAccountingCarsAndOwnersByGroups ({0}, {1}) GROUP BY Inspectorate_Id", inspectorateId, operationDate).ToList();
        }

        /// <summary>
        /// OUTER APPLY runs the function once for each inspectorate in InspectorateSet, keeping its
        /// rows with HasDiscardSvr = 0, and ISNULL turns empty sums into 0, so an inspectorate with
        /// no such rows is listed with zeros. GetRegistrationOldByGroups keeps the nonzero rows.
        /// </summary>
        public List<CarReportView> GetRegistrationByGroups(DateTime startDate, DateTime endDate)
        {
            // The five sums add up each count column separately per inspectorate. Example: if the
            // function returns rows with TractorCount 2 and 3 for inspectorate i, that
            // inspectorate gets TractorCount 5 and the other columns sum the same way.
            return _unitOfWork.ExecuteQuery<CarReportView>(@"SELECT i.Id AS Inspectorate_Id, ISNULL(SUM(TrailerCount),0) AS TrailerCount,
                ISNULL(SUM(TractorCount),0) AS TractorCount, ISNULL(SUM(RoadBuildingCount),0) AS RoadBuildingCount, ISNULL(SUM(AgriculturalCount),0) AS AgriculturalCount,
                ISNULL(SUM(OtherCount),0) AS OtherCount FROM InspectorateSet i OUTER APPLY (SELECT * FROM dbo.fnReportCarRegistrationSub (i.Id, {0}, {1}) WHERE HasDiscardSvr = 0) r GROUP BY i.Id", startDate, endDate).ToList();

        }

        /// <summary>
        /// Same query as GetRegistrationByGroups except for the filter HasDiscardSvr &lt;&gt; 0.
        /// Each inspectorate appears in both result lists. A row goes into exactly one of them when
        /// HasDiscardSvr is 0 or nonzero. Under SQL comparison rules, a row with NULL in
        /// HasDiscardSvr matches neither filter and is counted in neither list.
        /// </summary>
        public List<CarReportView> GetRegistrationOldByGroups(DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<CarReportView>(@"SELECT i.Id AS Inspectorate_Id, ISNULL(SUM(TrailerCount),0) AS TrailerCount,
                ISNULL(SUM(TractorCount),0) AS TractorCount, ISNULL(SUM(RoadBuildingCount),0) AS RoadBuildingCount, ISNULL(SUM(AgriculturalCount),0) AS AgriculturalCount,
                ISNULL(SUM(OtherCount),0) AS OtherCount FROM InspectorateSet i OUTER APPLY (SELECT * FROM dbo.fnReportCarRegistrationSub (i.Id, {0}, {1}) WHERE HasDiscardSvr <> 0) r GROUP BY i.Id", startDate, endDate).ToList();
        }


        /// <summary>
        /// Passes inspectorateId, startDate and endDate to the function in that order. The rows are
        /// returned exactly as the function produces them.
        /// </summary>
        public List<APDeregistrationDetailed> GetDeregistrationInformation(long? inspectorateId, DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<APDeregistrationDetailed>("SELECT * FROM dbo.fnPanelDeregistrationWithReasonAndIssueYear ({0}, {1}, {2})", inspectorateId, startDate, endDate).ToList();
        }

        /// <summary>
        /// Takes only an end date, with no start date, and passes the nullable inspectorate id
        /// through unchanged.
        /// </summary>
        public List<APCarGroupAndIssueYear> GetIssueYearsByGroups(long? inspectorateId, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<APCarGroupAndIssueYear>("SELECT * FROM dbo.fnPanelAgeAndGroupsOfCars ({0}, {1})", inspectorateId, endDate).ToList();
        }

        /// <summary>
        /// Unlike the other queries, the rows are requested as object and not as a dedicated row
        /// type, so the signature gives callers no typed columns.
        /// </summary>
        public List<object> GetChekupsDetailed(long? inspectorateId, DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<object>("SELECT * FROM dbo.fnPanelCheckupsDetailed ({0}, {1}, {2})", inspectorateId, startDate, endDate).ToList();
        }

        /// <summary>
        /// Has no inspectorate argument. The function gets only endDate, so any narrowing to an
        /// inspectorate happens outside this method.
        /// </summary>
        public List<APDriverInfo> GetDriversInfoDetailed(DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<APDriverInfo>("SELECT * FROM dbo.fnPanelDriversDetailed ({0})", endDate).ToList();
        }

        /// <summary>
        /// Selects only Inspectorate_Id and CertificateCount, so any other ReportMediumView members
        /// are not filled from this query.
        /// </summary>
        public List<ReportMediumView> GetIssuedUtmCount(long? inspectorateId, DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<ReportMediumView>("SELECT Inspectorate_Id, CertificateCount FROM dbo.fnReportMediumOperation ({0}, {1}, {2})", inspectorateId, startDate, endDate).ToList();
        }

        /// <summary>
        /// Runs the private overload once for each fixed combination of person-type id, article
        /// text and protocol solution, 66 queries in all, each its own ExecuteQuery call. Rows are
        /// appended in call order, with no merging or de-duplication. If every call returns
        /// nothing, the result is an empty list, never null.
        /// </summary>
        public List<APOffenderWithSum> GetOffendersAndSums(long? inspectorateId, DateTime startDate, DateTime endDate)
        {
            var result = new List<APOffenderWithSum>();
            var temp = new List<APOffenderWithSum>();

            // The first twelve calls, down to the one with "ч.1 ст. 19.22" and type 2, use
            // ProtocolSolutionConsts.ConsideredInIGTN.
            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "8.22", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "8.23", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            // "9.3" with person type 3 is requested here under ConsideredInIGTN and again later
            // under SubmittedToCourt. Its rows can therefore appear twice in the result, once for
            // each solution.
            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "9.3", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "9.3", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            // Article strings go to the function exactly as written. That includes the space in
            // "ч.1 ст. 12.37" and "ч.1 ст. 19.22" and its absence in "ч.1 ст.14.43", so editing a
            // string changes the argument the function gets.
            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст. 12.37", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.2 ст. 12.37", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.2 ст. 12.37", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.2 ст. 12.37", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст. 19.22", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст. 19.22", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.1 ст. 19.22", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.1 ст. 19.22", ProtocolSolutionConsts.ConsideredInIGTN);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            // From here to the end, all 54 remaining calls pass
            // ProtocolSolutionConsts.SubmittedToCourt.
            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "9.3", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.1 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.1 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.2 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.2 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.2 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.2 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.3 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.3 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.3 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.3 ст.14.43", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            // The "ст.14.44" calls use person types 1, 4 and 2 only, with no type-3 call, unlike
            // the "ст.14.43" calls above.
            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.1 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.1 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.2 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.2 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.2 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.3 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.3 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.3 ст.14.44", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "17.7", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "17.7", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "17.9", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст.19.4", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст.19.4", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.1 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.1 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.2 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.2 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.2 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.3 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.3 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.3 ст.19.4.1", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст.19.5", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст.19.5", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.1 ст.19.5", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.1 ст.19.5", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            // "19.6" is requested only for person type 1, and "19.26" below only for type 3. Any
            // other person type for these articles is not part of the result.
            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "19.6", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "19.7", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "19.7", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "19.7", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "19.7", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "19.26", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "19.33", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "19.33", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "19.33", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 3, "ч.1 ст.20.25", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 1, "ч.1 ст.20.25", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 4, "ч.1 ст.20.25", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            temp = GetOffendersAndSums(inspectorateId, startDate, endDate, 2, "ч.1 ст.20.25", ProtocolSolutionConsts.SubmittedToCourt);
            if (temp.Count != 0)
            {
                foreach (var i in temp)
                {
                    result.Add(i);
                };
            }

            // The list holds the rows of all 66 calls in the order the calls were made. Callers
            // can rely on rows from ConsideredInIGTN calls coming before rows from
            // SubmittedToCourt calls.
            return result;
        }

        /// <summary>
        /// The six arguments fill the placeholders {0}–{5} positionally: inspectorate, start date,
        /// end date, person type, article text, protocol solution. Reordering either list changes
        /// which value the function gets in each position.
        /// </summary>
        private List<APOffenderWithSum> GetOffendersAndSums(long? inspectorateId, DateTime startDate, DateTime endDate, long typePersonId, string articleViolations, long protocolSolutionId)
        {
            return _unitOfWork.ExecuteQuery<APOffenderWithSum>("SELECT * FROM dbo.fnPanelOffendersAndSums ({0}, {1}, {2}, {3}, {4}, {5})", inspectorateId, startDate, endDate, typePersonId, articleViolations, protocolSolutionId).ToList();
        }

        /// <summary>
        /// Unlike the other inspectorate-filtered queries here, inspectorateId is a non-nullable
        /// long, so a caller must supply a concrete id.
        /// </summary>
        public List<APPaymentsByOperation> GetPaymentsByOperations(long inspectorateId, DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<APPaymentsByOperation>("SELECT * FROM dbo.fnPanelPaymentsByOperations ({0}, {1}, {2})", inspectorateId, startDate, endDate).ToList();
        }

        /// <summary>
        /// start and finish fill the second and third function arguments, in the same positions as
        /// startDate and endDate in the other period queries.
        /// </summary>
        public List<APPrescriptionInfo> GetPrescriptionsInformation(long? inspectorateId, DateTime start, DateTime finish)
        {
            return _unitOfWork.ExecuteQuery<APPrescriptionInfo>("SELECT * FROM dbo.fnPanelPrescriptionsInformation ({0}, {1}, {2})", inspectorateId, start, finish).ToList();
        }
    }
}
