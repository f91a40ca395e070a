// Stand-in for the NuGet package LiteDB.Queryable, which is not served here: an IQueryable over a
// LiteDB collection. Each time the query runs, LiteDB reads the collection anew and LINQ filters,
// sorts and pages what it reads.
namespace LiteDB.Queryable
{
    public static class LiteCollectionQueryableExtensions
    {
        public static IQueryable<T> AsQueryable<T>(this ILiteCollection<T> collection)
        {
            return collection.FindAll().AsQueryable();
        }
    }
}
