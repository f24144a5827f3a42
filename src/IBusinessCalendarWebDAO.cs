/*
 * Contract implemented by BusinessCalendarWebDAO: non-working days, a single day by date, and the
 * years present.
 */
using IS.DaldeNia.Core.Data;
using System;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.NSI
{
    public interface IBusinessCalendarWebDAO
    {
        List<BusinessCalendar> GetAllNotWorkDays();
        BusinessCalendar GEtDay(DateTime date);
        List<int> GetYears();
    }
}
