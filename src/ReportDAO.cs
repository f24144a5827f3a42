/*
 * Reads generated reports with their inspector loaded. A report is found by user identifier, by
 * identifier and file name, or by inspector. Inspector lists come newest first by report date: in
 * full, limited to five, or limited to a recent window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class ReportDAO : AbstractDAO<Report>
    {
        public ReportDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected override IQueryable<Report> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.Inspector);
            }
        }

        public Report GetByIdForUser(string guid)
        {
            // Single throws when no report, or more than one, has this identifier.
            return DbSetView.Single(x => x.IdReportForUser == guid);
        }

        public Report GetByIdForUserAndName(string guid, string name)
        {
            // The same rule holds: exactly one report must match both the identifier and the file
            // name.
            return DbSetView.Single(x => x.IdReportForUser == guid && x.NameFile == name);
        }

        public List<Report> GetListByIdForUser(string guid)
        {
            return DbSetView.Where(x => x.IdReportForUser == guid).ToList();
        }

        public List<Report> GetByInspectorId(long inspector_id)
        {
            return DbSetView.Where(x => x.Inspector.Id == inspector_id).OrderByDescending(x => x.DateReport).ToList();
        }

       public List<Report> GetByInspectorIdTake5(long inspector_id)
        {
            return DbSetView.Where(x => x.Inspector.Id == inspector_id).OrderByDescending(x => x.DateReport).Take(5).ToList();
        }
      public List<Report> GetInLastDaysByInspectorId(long inspector_id,double lastDays)
        {
            // Uses local time and is computed once. A lastDays of 7 gives now minus seven days,
            // and fractions work: 0.5 means the last twelve hours.
            var lastDate=DateTime.Now.AddDays(-lastDays);
            return DbSetView.Where(x => x.Inspector.Id == inspector_id && x.DateReport >= lastDate ).OrderByDescending(x => x.DateReport).ToList();
        }
    }
}
