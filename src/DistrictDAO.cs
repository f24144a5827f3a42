/*
 * Reads districts from the data set. It returns all of them sorted by name, or a single one
 * matched by BTI code, BTI name, own name, or either name. Each single lookup expects at most one
 * match and wraps any failure in an exception with a Russian message naming that lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Объединяет реализацию функций округа
    /// </summary>
    public class DistrictDAO : AbstractDAO<District>
    {
        /// <summary>
        /// Конструктор с единицей работы.
        /// </summary>
        public DistrictDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {

        }


        /// <summary>
        /// Получает все округа, упорядоченные по наименованию.
        /// </summary>
        public override List<District> GetAll()
        {
            return DbSet.OrderBy(X => X.Name).ToList();
        }

        public District GetByBTICode(int btiCode)
        {
            try
            {
                // SingleOrDefault gives null when no district has this code and throws when two or
                // more share it. That error, like any other query failure, reaches the caller only
                // as the exception below, with the original as its inner exception.
                return DbSet.SingleOrDefault(x => x.BTICode == btiCode);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при получении округа по коду БТИ! ", ex);
            }
        }

        public District GetByBTIName(string name)
        {
            try
            {
                return DbSet.SingleOrDefault(x => x.BTIName == name);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при получении округа по наименованию БТИ! ", ex);
            }
        }

        public District GetByName(string name)
        {
            try
            {
                return DbSet.SingleOrDefault(x => x.Name == name);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при получении округа по наименованию! ", ex);
            }
        }

        public District GetByNameOrBTIName(string name)
        {
            try
            {
                // One name is tested against both fields, so if one district's Name equals another
                // district's BTIName, two rows match and the call ends in the wrapped exception.
                return DbSet.SingleOrDefault(x => x.Name == name || x.BTIName == name);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при получении округа по наименованию/наименованию БТИ! ", ex);
            }
        }
    }
}
