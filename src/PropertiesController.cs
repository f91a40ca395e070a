/*
 * Serves property listings over HTTP: one endpoint returns a single property by id, and the other
 * builds a filtered, sorted and paged search. Search starts from the whole Properties collection
 * and adds one Where clause for each recognised filter in the request, so the filters combine with
 * AND. It then hands the query to Envelope, which counts the matches, orders and pages them, and
 * projects them to DTOs. A sort field sent by the client is matched by FindSortProperty against
 * the public instance properties of Property, and only a matched name is passed to the dynamic
 * OrderBy string.
 */
using AutoMapper;
using LiteDB;
using LiteDB.Async;
using LiteDB.Queryable;
using FENLEVIA.UI.Web.Common.Model;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Dynamic.Core;
using System.Reflection;
using FENLEVIA.UI.Web.DataAccess;
using FENLEVIA.UI.Web.ViewModels;

namespace FENLEVIA.UI.Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PropertiesController : ControllerBase
    {
        private readonly ILogger<PropertiesController> Logger;
        private readonly TokkoLiteDB Db;
        private readonly IMapper Mapper;

        public PropertiesController(ILogger<PropertiesController> logger, TokkoLiteDB tokkoLiteDB, IMapper mapper)
        {
            Logger = logger;
            Db = tokkoLiteDB;
            Mapper = mapper;
        }

        [HttpGet("{id:int:required}")]
        public async Task<IActionResult> Get(int id)
        {
            // Looks up the record by Id and maps it to a DTO only when found; otherwise the
            // response is 404.
            var property = await Db.Properties.FirstOrDefaultAsync(x => x.Id == id);

            if (property is null)
            {
                return NotFound();
            }

            return Ok(Mapper.Map<PropertyDTO>(property));
        }

        [HttpPost("search")]
        public async Task<IActionResult> Search(SearchRequest searchRequest)
        {
            IQueryable<Property> query = Db.Properties;

            // Only the first "status" filter is read, and only its first value. Any value other
            // than the three cases adds no condition.
            var statusFilter = searchRequest.Filters?.FirstOrDefault(x => x.Field == "status");
            if (statusFilter is not null)
            {
                var firstValue = statusFilter.Values?.FirstOrDefault();

                if (!string.IsNullOrEmpty(firstValue))
                {
                    switch (firstValue)
                    {
                        case "opportunity":
                            query = query.Where(x => x.IsOpportunity);
                            break;
                        case "new":
                            // Keeps records whose DeletedAt falls within the 30 days before the
                            // server's local current time.
                            query = query.Where(x => x.DeletedAt > DateTime.Now.AddDays(-30));
                            break;
                        case "featured":
                            query = query.Where(x => x.IsStarredOnWeb);
                            break;
                    }
                }
            }

            // OPERATION
            var operation = searchRequest.Filters?.FirstOrDefault(x => x.Field == "operation");
            // A filter that is present but has no values is skipped, so it adds no condition.
            if (operation is not null && operation.Values is not null && operation.Values.Count() > 0)
            {
                query = query.Where(x => operation.Values.Contains(x.OperationType));
            }

            // LOCATION
            var location = searchRequest.Filters?.FirstOrDefault(x => x.Field == "location");
            if (location is not null && location.Values is not null && location.Values.Count() > 0)
            {
                // Values that fail to parse as integers are dropped. If none parse, the list is
                // empty and Contains matches no record, so the search returns nothing.
                var intLocations = location.Values.Where(x => int.TryParse(x, out _)).Select(x => int.Parse(x)).ToList();
                query = query.Where(x => intLocations.Contains(x.LocationId));
            }

            // PRICE
            var priceCurrency = searchRequest.Filters?.FirstOrDefault(x => x.Field == "priceCurrency");
            var price = searchRequest.Filters?.FirstOrDefault(x => x.Field == "price");

            // Price applies only when a currency filter has a value and price has exactly two
            // values. Only the first currency value is used.
            if (priceCurrency is not null && priceCurrency.Values is not null && priceCurrency.Values.Count() > 0 && price is not null && price.Values is not null && price.Values.Count() == 2)
            {
                var currency = priceCurrency.Values.First();
                // The two values are sorted, so their order does not matter: ["500","100"] gives
                // from 100 and to 500, and both bounds are inclusive. If either value fails to
                // parse, only one number remains and the price condition is skipped.
                var numbers = price.Values.Where(x => double.TryParse(x, out _)).Select(x => double.Parse(x)).OrderBy(x => x);

                if (numbers.Count() == 2)
                {
                    var from = numbers.First();
                    var to = numbers.Last();

                    query = query.Where(x => x.OperationCurrency == currency && x.OperationPrice >= from && x.OperationPrice <= to);
                }
            }

            // ADDRESS
            var address = searchRequest.Filters?.FirstOrDefault(x => x.Field == "address");
            // The address filter needs exactly one value and matches it as a substring of Address.
            if (address is not null && address.Values is not null && address.Values.Count() == 1)
            {
                var addressValue = address.Values.First();

                if (addressValue is not null)
                {
                    query = query.Where(x => x.Address.Contains(addressValue));
                }
            }

            // ROOM
            var roomAmount = searchRequest.Filters?.FirstOrDefault(x => x.Field == "room_amount");
            if (roomAmount is not null && roomAmount.Values is not null && roomAmount.Values.Count() > 0)
            {
                var intRooms = roomAmount.Values.Where(x => int.TryParse(x, out _)).Select(x => int.Parse(x));

                // A value of 5 also means five or more rooms: ["2","5"] matches 2, 5, 6 and
                // higher, while ["2","3"] matches only 2 and 3.
                if (intRooms.Contains(5))
                {
                    query = query.Where(x => intRooms.Contains(x.RoomAmount) || x.RoomAmount >= 5);
                }
                else
                {
                    query = query.Where(x => intRooms.Contains(x.RoomAmount));
                }
            }
            
            // TYPE
            var type = searchRequest.Filters?.FirstOrDefault(x => x.Field == "type");
            if (type is not null && type.Values is not null && type.Values.Count() > 0)
            {
                var types = type.Values.Where(x => int.TryParse(x, out _)).Select(x => int.Parse(x)).ToList();
                query = query.Where(x => types.Contains(x.PropertyTypeId));
            }

            return await Envelope(searchRequest, query);
        }

        private async Task<IActionResult> Envelope(SearchRequest searchRequest, IQueryable<Property> query)
        {
            // META
            var totalCount = await query.CountAsync();
            // The total count is taken before paging, so it covers every match. A missing Skip
            // defaults to 0 and a missing Limit to 10.
            var skip = searchRequest.Skip.HasValue ? searchRequest.Skip.Value : 0;
            var limit = searchRequest.Limit.HasValue ? searchRequest.Limit.Value : 10;

            // ORDER - PAGINATION
            IQueryable<Property> orderBy;
            var sortProperty = FindSortProperty(searchRequest.Sort);
            // Direction must be exactly "ASC" or "DESC", case-sensitive. Any other value, or an
            // unknown sort field, falls back to the newest DeletedAt first.
            if (sortProperty is not null && (searchRequest.Direction == "ASC" || searchRequest.Direction == "DESC"))
            {
                // Builds the ordering from the reflected name, not the raw input. For example,
                // sort " operationprice " with DESC becomes "OperationPrice descending".
                orderBy = query.OrderBy(sortProperty.Name + (searchRequest.Direction == "DESC" ? " descending" : string.Empty)).Skip(skip).Take(limit);
            }
            else
            {
                orderBy = query.OrderByDescending(x => x.DeletedAt).Skip(skip).Take(limit);
            }

            // Meta echoes the whole request back as Page, so clients can see the skip, limit and
            // sort that were applied.
            var envelope = new ResponseEnvelope
            {
                Meta = new MetaData()
                {
                    TotalCount = totalCount,
                    Page = searchRequest
                },
                Properties = await Mapper.ProjectTo<PropertyDTO>(orderBy).ToListAsync()
            };

            return Ok(envelope);
        }

        private static PropertyInfo? FindSortProperty(string? sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
            {
                return null;
            }

            // The sort text is trimmed and compared without regard to case, and the first matching
            // public instance property is returned, or null if none matches.
            return typeof(Property)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => string.Equals(p.Name, sort.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
