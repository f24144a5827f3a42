using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// Filtering and sorting of in-memory lists by property names, as the web grids send them.
    /// </summary>
    public static class DynamicQueryExtensions
    {
        /// <summary>
        /// Keeps the items whose named properties match the search values: "eq" compares for
        /// equality, anything else (jqGrid's "cn") looks for the text, ignoring case.
        /// </summary>
        public static IEnumerable<T> WhereDynamic<T>(this IEnumerable<T> source, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType)
        {
            if (searchBy == null)
                return source;
            foreach (var search in searchBy.Where(x => x.Value != null && !string.IsNullOrEmpty(x.Value.Value)))
            {
                var property = GetProperty(typeof(T), search.Key);
                string type;
                var equal = searchByType != null && searchByType.TryGetValue(search.Key, out type) && type == "eq";
                var text = search.Value.Value;
                source = source.Where(x =>
                {
                    var value = ToText(property.GetValue(x));
                    return equal ? string.Equals(value, text, StringComparison.OrdinalIgnoreCase)
                        : value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                }).ToList();
            }
            return source;
        }

        /// <summary>
        /// Sorts by "Property", "Property DESC" or "Property:true" (true: descending); without a
        /// sort, by the default one.
        /// </summary>
        public static IEnumerable<T> OrderDynamic<T>(this IEnumerable<T> source, string sortBy, string defaultSortBy)
        {
            var sort = string.IsNullOrWhiteSpace(sortBy) ? defaultSortBy : sortBy;
            if (string.IsNullOrWhiteSpace(sort))
                return source;
            var parts = sort.Trim().Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
            var property = GetProperty(typeof(T), parts[0]);
            var descending = parts.Length > 1 && (parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase) || parts[1].Equals("true", StringComparison.OrdinalIgnoreCase));
            return descending ? source.OrderByDescending(x => property.GetValue(x)) : source.OrderBy(x => property.GetValue(x));
        }

        private static PropertyInfo GetProperty(Type type, string name)
        {
            return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }

        private static string ToText(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
