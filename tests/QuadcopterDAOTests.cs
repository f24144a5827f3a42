/*
 * Checks that QuadcopterCarDAO splits cars by select type, and that
 * QuadcopterFileDAO.FindDuplicate recognises a file with the same name and video date. Other
 * tests' cars share the database, so the car test uses Contains and DoesNotContain rather than
 * exact lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.BLL.NSI.Param.SRService;
using IS.DaldeNia.Core.Data;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class QuadcopterDAOTests
    {
        [Fact]
        public void CarsAreListedBySelectTypeAndArchivedOnesOnlyAsArchived()
        {
            using (var uow = TestDatabase.Open())
            {
                // A car with CarOperation_Id set is expected under scheduled inspection, and one
                // without it under non-scheduled inspection.
                var scheduled = Save(uow, new QuadcopterCar { CarOperation_Id = 1 });
                var unscheduled = Save(uow, new QuadcopterCar());
                // This car would count as scheduled, but because it is archived it must appear
                // only under Archived.
                var archived = Save(uow, new QuadcopterCar { CarOperation_Id = 1, Archive = true });
                var dao = new QuadcopterCarDAO(uow);
                // Maps a select type to the ids the DAO returns for it, so each type is queried
                // with the same parameters.
                Func<QuadcopterCarSelectType, List<long>> list = type => dao.Get(new QuadcopterCarQueryParam { SelectType = type }).Select(x => x.Id).ToList();
                var s = list(QuadcopterCarSelectType.ScheduledInspection);
                var n = list(QuadcopterCarSelectType.NonScheduledInspection);
                Assert.Contains(scheduled.Id, s);
                Assert.Contains(unscheduled.Id, n);
                Assert.DoesNotContain(unscheduled.Id, s);
                Assert.DoesNotContain(scheduled.Id, n);
                Assert.Contains(archived.Id, list(QuadcopterCarSelectType.Archived));
                // Neither active list may contain the archived car.
                Assert.DoesNotContain(archived.Id, s.Concat(n));
            }
        }

        [Fact]
        public void AFileWithTheSameNameAndVideoDateIsADuplicate()
        {
            // A unique name ensures that the only existing file it can match is the one saved
            // here.
            var name = TestDatabase.Unique("видео");
            var date = new DateTime(2024, 3, 1, 10, 30, 0);
            using (var uow = TestDatabase.Open())
            {
                // The file is saved together with a new car because it is attached through the
                // navigation property.
                Save(uow, new QuadcopterFile { Name = name, VideoDate = date, QuadcopterCar = new QuadcopterCar() });
                var dao = new QuadcopterFileDAO(uow);
                Assert.True(dao.FindDuplicate(new QuadcopterFile { Name = name, VideoDate = date }));
                // Moving VideoDate by one day is enough for the file to stop counting as a
                // duplicate, so both name and date take part in the match.
                Assert.False(dao.FindDuplicate(new QuadcopterFile { Name = name, VideoDate = date.AddDays(1) }));
            }
        }
    }
}
