/*
 * Search response pairing Meta totals with one page of listings.
 */
namespace FENLEVIA.UI.Web.ViewModels
{
    public class ResponseEnvelope
    {
        public MetaData Meta { get; set; } = new();
        public List<PropertyDTO> Properties { get; set; } = new();
    }
}
