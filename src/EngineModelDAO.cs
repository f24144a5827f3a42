/*
 * Manages engine models owned by inspectorates. Lists are scoped to one inspectorate or to the
 * centralized reference whose inspectorate has Code 0. A paged grid load counts the filtered rows,
 * then wraps the same SQL in a row_number window built by GetPaging. The static
 * AddMarkEngineModelDistinct works in its own committed unit of work. It links a mark to a named
 * engine model of Current.Inspectorate_Id, reusing an active model or creating one, and adds no
 * duplicate link.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Text.RegularExpressions;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    public class EngineModelDAO : AbstractDAO<EngineModel>
    {
        /// <summary>
        /// Accepts only comma-separated column names, optionally bracketed, each with an optional
        /// ASC or DESC. For example, "Name DESC, [Id]" passes, while text with parentheses or
        /// semicolons does not.
        /// </summary>
        private static readonly Regex SortPattern = new Regex(@"^\s*\[?\w+\]?(\s+(ASC|DESC))?(\s*,\s*\[?\w+\]?(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase);

        public EngineModelDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override IQueryable<EngineModel> DbSetView
        {
            get
            {
                return DbSet;
            }
        }

        /// <summary>
        /// Get materializes the scoped list first, so the IsActive filter runs in memory.
        /// </summary>
        public List<EngineModel> GetActive(Inspectorate curretnInsp, bool isMain, bool centralizedMarkReference)
        {
            return Get(curretnInsp, isMain, centralizedMarkReference).Where(x => x.IsActive).ToList();
        }

        /// <summary>
        /// Outside the main branch with centralization off, curretnInsp must be non-null. With
        /// centralization on, the inspectorate is ignored and Code 0 models return. For the main
        /// branch, a null inspectorate also falls back to Code 0 models.
        /// </summary>
        public List<EngineModel> Get(Inspectorate curretnInsp, bool isMain, bool centralizedMarkReference)
        {
            List<EngineModel> list;
            if (!isMain)
            {
                if (!centralizedMarkReference)
                {
                    list = DbSetView.Where(x => x.Inspectorate.Id == curretnInsp.Id).ToList();
                }
                else
                {
                    list = DbSetView.Where(x => x.Inspectorate.Code == 0).ToList();
                }

            }
            else
            {
                if (curretnInsp != null)
                {
                    list = DbSetView.Where(x => x.Inspectorate.Id == curretnInsp.Id).ToList();
                }
                else
                {
                    list = DbSetView.Where(x => x.Inspectorate.Code == 0).ToList();
                }

            }
            return list;
        }

        /// <summary>
        /// Soft delete: clears IsActive and saves. Any failure is rethrown as ApplicationException
        /// with the original as inner exception.
        /// </summary>
        public void DeactivateAndCommit(long id)
        {
            try
            {
                EngineModel model = GetById(id);
                model.IsActive = false;
                _unitOfWork.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Невозможно удалить запись. Вероятно, запись используется другими таблицами.", ex);
            }
        }

        public List<EngineModel> GetAll(int codeRegion, int codeInspectorate)
        {
            // Both codes must match on the same inspectorate. Inactive models are included.
            return DbSet.Where(x => x.Inspectorate.Code == codeInspectorate && x.Inspectorate.RegionCode == codeRegion).ToList();
        }

        /// <summary>
        /// Обертывает sql запрос так, как нужно для постраничного вывода. Необходимы поля Id, RowNumber.
        /// </summary>
        /// <param name="s">Строка с sql запросом, без лимитов</param>
        /// <param name="start">Начало</param>
        /// <param name="limit">Количество записей</param>
        /// <param name="sort">Сортировка</param>
        public static string GetPaging(string s, int start, int limit, string sort)
        {
            // A null sort or one that fails SortPattern becomes "(select null)", which imposes no
            // particular order. Id is always appended inside row_number as a tiebreaker.
            if (sort == null || !SortPattern.IsMatch(sort))
                sort = "(select null)";
            // Rows are numbered from 1. For example, start 20 with limit 10 selects _pagenumber 21
            // through 30. The outer ORDER BY repeats the sort because the order of a derived table
            // is not kept.
            return string.Format("select * from (select row_number() over(order by " + sort + ", Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by " + sort, s, start + 1, start + limit, sort);
        }

        /// <summary>
        /// Загружает данные для грида с постраничным выводом.
        /// </summary>
        /// <param name="start">Номер записи, с которой начинается выборка</param>
        /// <param name="limit">Количество записей на странице.</param>
        /// <param name="sort">Сортировка</param>
        /// <param name="count">Общее количество записей.</param>
        public List<EngineModel> GetWithPaging(long? Inspectorate_Id, int start, int limit, string sort, out int count)
        {
            // The {0} placeholder appears twice and is filled from Inspectorate_Id by
            // ExecuteQuery. When Inspectorate_Id is null, "{0} IS NULL" is true and models of
            // every inspectorate are included.
            string sqlSelectString = @"SELECT Id, Name, EnginePowerLS, EnginePowerKW, EngineVolume, IsActive, Note, Inspectorate_Id FROM EngineModelSet WHERE {0} IS NULL OR Inspectorate_Id = {0}";
            // The count runs the same filter without paging, so it gives the total across all
            // pages.
            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + sqlSelectString + ") t", Inspectorate_Id).First();

            // GetPaging's string.Format inserts sqlSelectString as an argument and does not
            // reparse it. The {0} placeholders therefore survive and are bound to Inspectorate_Id
            // here.
            return _unitOfWork.ExecuteQuery<EngineModel>(GetPaging(sqlSelectString, start, limit, sort), Inspectorate_Id).ToList();
        }

        public static void AddMarkEngineModelDistinct(long mark_Id, string engineModelName, decimal? enginePowerKW, decimal? enginePowerLS, decimal? engineVolume)
        {
            // A null, empty or whitespace name does nothing.
            if (!string.IsNullOrWhiteSpace(engineModelName))
            {
                using (var context = new UnitOfWork(false))
                {
                    // Looks for an existing link from this mark to an active model with that name.
                    // Both the model and the mark must belong to Current.Inspectorate_Id. If one
                    // exists, nothing is added.
                    MarkEngineModel markEngineModel = context.DbSet<MarkEngineModel>()
                                                             .Where(x => x.Mark_Id == mark_Id &&
                                                                         x.EngineModel.Name == engineModelName &&
                                                                         x.EngineModel.Inspectorate_Id == Current.Inspectorate_Id &&
                                                                         x.EngineModel.IsActive &&
                                                                         x.Mark.Inspectorate_Id == Current.Inspectorate_Id)
                                                             .FirstOrDefault();
                    if (markEngineModel == null)
                    {
                        // The projection is to long, so FirstOrDefault gives 0 when no active
                        // model with that name exists. A result of 0 leads to creating the model.
                        long? engineModelId = context.DbSet<EngineModel>()
                                                     .Where(x => x.Name == engineModelName && 
                                                                    x.IsActive && 
                                                                    x.Inspectorate_Id == Current.Inspectorate_Id)
                                                     .Select(x => x.Id)
                                                     .FirstOrDefault();

                        if (engineModelId == null || engineModelId == 0)
                        {
                            var dao = new EngineModelDAO(context);
                            EngineModel engineModel = dao.Add(new EngineModel
                            {
                                Name = engineModelName,
                                EnginePowerKW = enginePowerKW,
                                EnginePowerLS = enginePowerLS,
                                EngineVolume = engineVolume,
                                Inspectorate_Id = Current.Inspectorate_Id,
                                IsActive = true
                            });

                            // The new model is saved first so that engineModel.Id holds its stored
                            // key before the link refers to it.
                            context.SaveChanges();

                            engineModelId = engineModel.Id;
                        }

                        // The new link is never marked as default. It is committed by the second
                        // SaveChanges.
                        context.DbSet<MarkEngineModel>().Add(new MarkEngineModel
                        {
                            IsDefault = false,
                            Mark_Id = mark_Id,
                            EngineModel_Id = engineModelId
                        });

                        context.SaveChanges();
                    }
                }
            }
        }
    }
}
