/*
 * Listing record stored in LiteDB's Property collection, where LiteDB takes the Id property as the
 * document key by convention. PropertyDTO repeats every member by name and type, so AutoMapper
 * copies it unchanged.
 */
namespace FENLEVIA.UI.Web.Common.Model
{
    public class Property
    {
        public int Id { get; set; }
        public int LocationId { get; set; }
        public int RoomAmount { get; set; }
        public int PropertyTypeId { get; set; }
        public double OperationPrice { get; set; }
        public string OperationType { get; set; } = string.Empty;
        public string OperationCurrency { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public bool IsOpportunity { get; set; }
        public bool IsStarredOnWeb { get; set; }
        public DateTime DeletedAt { get; set; }
    }
}
