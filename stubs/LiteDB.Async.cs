// Stand-in for the NuGet package LiteDB.Async, which is not served here: only the async query
// operators that PropertiesController calls, each running the query through LINQ.
using System.Linq.Expressions;

namespace LiteDB.Async
{
    public static class QueryableAsyncExtensions
    {
        public static Task<T?> FirstOrDefaultAsync<T>(this IQueryable<T> query, Expression<Func<T, bool>> predicate)
        {
            return Task.FromResult(query.FirstOrDefault(predicate));
        }

        public static Task<int> CountAsync<T>(this IQueryable<T> query)
        {
            return Task.FromResult(query.Count());
        }

        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> query)
        {
            return Task.FromResult(query.ToList());
        }
    }
}
