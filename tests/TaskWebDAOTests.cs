/*
 * Checks that TaskWebDAO pages tasks for an inspector, covering their own tasks, tasks of
 * inspectors passed in as delegated, and tasks where they are the responsible inspector. It also
 * checks that numbering continues from the saved six-digit numbers. The same time is used as both
 * ends of the date range, so only tasks at that moment match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class TaskWebDAOTests
    {
        // The only test that adds tasks, so the list starts empty.
        [Fact]
        public void TasksArePagedForOwnAndDelegatedInspectorsAndNumbered()
        {
            using (var uow = TestDatabase.Open())
            {
                var dao = new TaskWebDAO(uow);
                // With no tasks saved, numbering starts at "000001".
                Assert.Equal("000001", dao.GetNextNumber());

                var me = Save(uow, new Inspector());
                var deputy = Save(uow, new Inspector());
                var stranger = Save(uow, new Inspector());
                var status = Save(uow, new TaskTaltatorStatus { Name = "Новая" });
                var day = new DateTime(2024, 6, 10, 15, 0, 0);
                // The first three tasks should match for "me": its own task, the delegated
                // deputy's task, and a stranger's task with "me" as responsible. 000003 belongs
                // only to the stranger, and 000002 is five days outside the range.
                Save(uow, new TaskTaltator { Number = "000007", Date = day, Inspector_Id = me.Id, TaskTaltatorStatus_Id = status.Id });
                Save(uow, new TaskTaltator { Number = "1234567", Date = day, Inspector_Id = deputy.Id });
                Save(uow, new TaskTaltator { Number = "А12345", Date = day, Inspector_Id = stranger.Id, InspectorResponsible_Id = me.Id });
                Save(uow, new TaskTaltator { Number = "000003", Date = day, Inspector_Id = stranger.Id });
                Save(uow, new TaskTaltator { Number = "000002", Date = day.AddDays(-5), Inspector_Id = me.Id });

                int count;
                // Page index 1 of size 1, sorted by Number over "000007", "1234567", "А12345",
                // returns the second item, so pages count from zero. The total is still 3.
                var page = dao.GetAllWithPaging(me.Id, day, day, 1, 1, "Number", null, new List<long> { deputy.Id }, out count);
                Assert.Equal(3, count);
                Assert.Equal("1234567", page.Single().Number);
                // The extra condition is passed as an SQL fragment. With no delegated list, only
                // "me"'s task with status "Новая" remains.
                page = dao.GetAllWithPaging(me.Id, day, day, 0, 10, "Number", " AND Status = N'Новая'", null, out count);
                Assert.Equal(1, count);
                Assert.Equal("000007", page.Single().Number);

                // Numbering continues after 000007, so the seven-digit 1234567 and the lettered
                // А12345 do not raise the next number.
                Assert.Equal("000008", dao.GetNextNumber());
            }
        }
    }
}
