/*
 * Holds one LiteDatabase opened from the TokkoLiteDB connection string, and startup registers it
 * once for the whole app.
 */
using FENLEVIA.UI.Web.Common.Model;
using LiteDB;
using LiteDB.Queryable;

namespace FENLEVIA.UI.Web.DataAccess
{
    public class TokkoLiteDB
    {
        private readonly LiteDatabase Database;

        public TokkoLiteDB(IConfiguration configuration)
        {
            Database = new LiteDatabase(configuration.GetConnectionString("TokkoLiteDB"));
        }

        /// <summary>
        /// Builds a new query on each read.
        /// </summary>
        public IQueryable<Property> Properties => Database.GetCollection<Property>().AsQueryable();
    }
}
