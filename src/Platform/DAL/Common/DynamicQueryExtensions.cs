using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Filtering and sorting of lists and queries by property names, as the web grids send them.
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
        /// The same filter composed into a query, so that it runs in the database and the query
        /// goes on there (conditions on navigation properties included): a text property
        /// contains the value ("eq": equals it), any other equals the value read from the text.
        /// </summary>
        public static IQueryable<T> WhereDynamic<T>(this IQueryable<T> source, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType)
        {
            if (searchBy == null)
                return source;
            foreach (var search in searchBy.Where(x => x.Value != null && !string.IsNullOrEmpty(x.Value.Value)))
            {
                var x = Expression.Parameter(typeof(T), "x");
                var member = Expression.Property(x, GetProperty(typeof(T), search.Key));
                string type;
                var equal = searchByType != null && searchByType.TryGetValue(search.Key, out type) && type == "eq";
                var text = search.Value.Value;
                Expression body;
                if (member.Type != typeof(string))
                    body = Expression.Equal(member, Expression.Constant(Convert.ChangeType(text, Nullable.GetUnderlyingType(member.Type) ?? member.Type, CultureInfo.InvariantCulture), member.Type));
                else if (equal)
                    body = Expression.Equal(member, Expression.Constant(text));
                else
                    body = Expression.Call(member, "Contains", null, Expression.Constant(text));
                source = source.Where(Expression.Lambda<Func<T, bool>>(body, x));
            }
            return source;
        }

        /// <summary>
        /// Sorts by "Property", "Property DESC" or "Property:true" (true: descending); without a
        /// sort, by the default one.
        /// </summary>
        public static IEnumerable<T> OrderDynamic<T>(this IEnumerable<T> source, string sortBy, string defaultSortBy)
        {
            bool descending;
            var property = GetSortProperty(typeof(T), sortBy, defaultSortBy, out descending);
            if (property == null)
                return source;
            return descending ? source.OrderByDescending(x => property.GetValue(x)) : source.OrderBy(x => property.GetValue(x));
        }

        /// <summary>
        /// The same sort composed into a query.
        /// </summary>
        public static IQueryable<T> OrderDynamic<T>(this IQueryable<T> source, string sortBy, string defaultSortBy)
        {
            bool descending;
            var property = GetSortProperty(typeof(T), sortBy, defaultSortBy, out descending);
            if (property == null)
                return source;
            var x = Expression.Parameter(typeof(T), "x");
            var key = Expression.Lambda(Expression.Property(x, property), x);
            return source.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), descending ? "OrderByDescending" : "OrderBy",
                new[] { typeof(T), property.PropertyType }, source.Expression, Expression.Quote(key)));
        }

        private static PropertyInfo GetSortProperty(Type type, string sortBy, string defaultSortBy, out bool descending)
        {
            var sort = string.IsNullOrWhiteSpace(sortBy) ? defaultSortBy : sortBy;
            descending = false;
            if (string.IsNullOrWhiteSpace(sort))
                return null;
            var parts = sort.Trim().Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
            descending = parts.Length > 1 && (parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase) || parts[1].Equals("true", StringComparison.OrdinalIgnoreCase));
            return GetProperty(type, parts[0]);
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
