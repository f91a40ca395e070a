/*
 * One search criterion: a field name and its values, both optional.
 */
namespace FENLEVIA.UI.Web.ViewModels
{
    public class SearchFilter
    {
        public string? Field { get; set; }
        public List<string>? Values { get; set; }
    }
}
