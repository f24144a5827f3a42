/*
 * Sets the session fields of Current, then, inside one unit of work, adds two countries and two
 * districts when a marker row is missing, saves them, and prints each reference book and one
 * lookup from it. Each seed is guarded by a single code (country 643, district BTI code 1), so a
 * rerun skips the adds once that row is stored.
 */
using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.NSI;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.Example
{
    /// <summary>
    /// Uses the library as a client program does: sets the session, opens a unit of work and
    /// works with a few reference books through their DAOs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The server comes from DALDENIA_SQL_SERVER; when that variable is unset, the
            // host,port literal is used instead.
            Current.ServerName = Environment.GetEnvironmentVariable("DALDENIA_SQL_SERVER") ?? "127.0.0.1,14330";
            Current.DatabaseName = "DaldeNiaExample";
            Current.DbAdminLogin = "sa";
            Current.DbAdminPassword = "sa";

            using (var unitOfWork = new UnitOfWork(false))
            {
                var countries = new CountryDAO(unitOfWork);
                // Only code 643 is tested; code 112 is assumed to exist whenever 643 does.
                if (countries.GetByCode(643) == null)
                {
                    countries.Add(new Country { FullName = "Российская Федерация", CountryCode = 643 });
                    countries.Add(new Country { FullName = "Республика Беларусь", CountryCode = 112 });
                    // One save stores both added countries together.
                    unitOfWork.SaveChanges();
                }
                countries.Load();
                Console.WriteLine("Countries:");
                foreach (var country in countries.GetAll())
                    Console.WriteLine("  {0} {1}", country.CountryCode, country.FullName);
                // The result is dereferenced without a null check, so a country with code 112 must
                // exist at this point.
                Console.WriteLine("Code 112: {0}", countries.GetByCode(112).FullName);

                var districts = new DistrictDAO(unitOfWork);
                if (districts.GetByBTICode(1) == null)
                {
                    districts.Add(new District { Name = "Центральный", BTIName = "ЦАО", BTICode = 1 });
                    districts.Add(new District { Name = "Северный", BTIName = "САО", BTICode = 2 });
                    unitOfWork.SaveChanges();
                }
                Console.WriteLine("Districts:");
                foreach (var district in districts.GetAll())
                    Console.WriteLine("  {0} {1} ({2})", district.BTICode, district.Name, district.BTIName);
                // Needs a district whose BTI name is САО, since the result is dereferenced without
                // a check.
                Console.WriteLine("BTI name САО: {0}", districts.GetByBTIName("САО").Name);
            }
        }
    }
}
