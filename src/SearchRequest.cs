/*
 * Search body where every member is optional; the tests show unset Skip and Limit acting as 0 and
 * 10.
 */
namespace FENLEVIA.UI.Web.ViewModels
{
    public class SearchRequest
    {
        public List<SearchFilter>? Filters { get; set; }
        public int? Skip { get; set; }
        public int? Limit { get; set; }
        public string? Sort { get; set; }
        public string? Direction { get; set; }
    }
}
