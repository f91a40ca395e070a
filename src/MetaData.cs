/*
 * Search totals: TotalCount counts matches before paging; Page holds a SearchRequest.
 */
namespace FENLEVIA.UI.Web.ViewModels
{
    public class MetaData
    {
        public int TotalCount { get; set; }
        public SearchRequest Page { get; set; } = new();
    }
}
