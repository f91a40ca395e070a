/*
 * Starts the program in memory over HTTP against a seeded temporary LiteDB file, then checks
 * lookup by id and the search endpoint's filtering, sorting and paging. One Api fixture is built
 * for the whole class and shared by every test, and the tests only read from it. Each test builds
 * its own client. Expected ids are traced from the seed formulas.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using FENLEVIA.UI.Web.Common.Model;
using LiteDB;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace FENLEVIA.UI.Web.Tests
{
    // Starts the real program on a LiteDB file holding listings 1 to 12. Listing i costs
    // (5 * i mod 13) * 100000 USD, has i mod 7 rooms, was deleted 7 * (13 - i) days ago, is for
    // sale when i is even, and only 3 is an opportunity and only 4 is featured.
    public class PropertiesApiTests : IClassFixture<PropertiesApiTests.Api>
    {
        public class Api : IDisposable
        {
            /// <summary>
            /// A fresh Guid per fixture keeps each run's file apart.
            /// </summary>
            private readonly string DatabaseFile = Path.Combine(Path.GetTempPath(), $"properties-{Guid.NewGuid()}.db");
            public readonly WebApplicationFactory<Program> Factory;

            public Api()
            {
                // Disposing the seeding connection closes the file before the app opens it with
                // its own LiteDatabase.
                using (var db = new LiteDatabase(DatabaseFile))
                {
                    // Example, i = 3: price (15 mod 13) * 100000 = 200000, 3 rooms, Rent, deleted
                    // 70 days ago.
                    db.GetCollection<Property>().InsertBulk(Enumerable.Range(1, 12).Select(i => new Property
                    {
                        Id = i,
                        LocationId = i,
                        RoomAmount = i % 7,
                        PropertyTypeId = i,
                        OperationPrice = 5 * i % 13 * 100000,
                        OperationType = i % 2 == 0 ? "Sale" : "Rent",
                        OperationCurrency = "USD",
                        Address = $"Street {i}",
                        IsOpportunity = i == 3,
                        IsStarredOnWeb = i == 4,
                        DeletedAt = DateTime.Now.AddDays(-7 * (13 - i)),
                    }));
                }

                // Overrides ConnectionStrings:TokkoLiteDB, which TokkoLiteDB reads when
                // constructed, so the app opens this file.
                Factory = new WebApplicationFactory<Program>()
                    .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:TokkoLiteDB", $"Filename={DatabaseFile}"));
            }

            public void Dispose()
            {
                Factory.Dispose();
                // Runs after the factory is disposed, so the app is stopped before its file is
                // removed.
                File.Delete(DatabaseFile);
            }
        }

        private readonly HttpClient Client;

        public PropertiesApiTests(Api api)
        {
            Client = api.Factory.CreateClient();
        }

        /// <summary>
        /// Throws on any non-success status. Returns the count before paging and the page's ids in
        /// response order, read by their camelCase JSON names.
        /// </summary>
        private async Task<(int TotalCount, int[] Ids)> Search(object request)
        {
            var response = await Client.PostAsJsonAsync("api/properties/search", request);
            response.EnsureSuccessStatusCode();
            var envelope = await response.Content.ReadFromJsonAsync<JsonElement>();
            var ids = envelope.GetProperty("properties").EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToArray();
            return (envelope.GetProperty("meta").GetProperty("totalCount").GetInt32(), ids);
        }

        /// <summary>
        /// Serializes as {field, values}, the shape of SearchFilter.
        /// </summary>
        private static object Filter(string field, params string[] values) => new { field, values };

        private Task<(int TotalCount, int[] Ids)> Filtered(params object[] filters) => Search(new { filters });

        [Fact]
        public async Task GetReturnsTheStoredListingAndNotFoundForAnUnknownId()
        {
            var listing = await Client.GetFromJsonAsync<JsonElement>("api/properties/3");
            Assert.Equal("Street 3", listing.GetProperty("address").GetString());
            Assert.Equal(200000, listing.GetProperty("operationPrice").GetDouble());

            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("api/properties/99")).StatusCode);
        }

        [Fact]
        public async Task SearchFiltersSortsAndPages()
        {
            // Sale listings are the even ids, priced 2:1000000, 4:700000, 6:400000, 8:100000,
            // 10:1100000 and 12:800000. Descending gives 10, 2, 12, 4, 6, 8; skip 1 and limit 2
            // leave 2 and 12, and the total stays 6.
            var result = await Search(new { filters = new[] { Filter("operation", "Sale") }, sort = "operationPrice", direction = "DESC", skip = 1, limit = 2 });

            Assert.Equal(6, result.TotalCount);
            Assert.Equal(new[] { 2, 12 }, result.Ids);
        }

        [Fact]
        public async Task StatusFiltersByItsFirstValueAndIgnoresAnUnknownOne()
        {
            Assert.Equal(new[] { 3 }, (await Filtered(Filter("status", "opportunity", "featured"))).Ids);
            Assert.Equal(new[] { 4 }, (await Filtered(Filter("status", "featured"))).Ids);
            // Listings 12 to 9 were deleted 7 to 28 days ago; 8 is 35 days back and is left out.
            Assert.Equal(new[] { 12, 11, 10, 9 }, (await Filtered(Filter("status", "new"))).Ids);
            Assert.Equal(12, (await Filtered(Filter("status", "sold"))).TotalCount);
        }

        [Fact]
        public async Task PriceBoundsAreSortedAndDroppedWhenOneFailsToParseOrNoCurrencyIsGiven()
        {
            // Bounds 500000 and 100000 act as 100000 to 500000 inclusive: listings 8, 3, 11, 6 and
            // 1 cost 100000, 200000, 300000, 400000 and 500000.
            Assert.Equal(new[] { 11, 8, 6, 3, 1 }, (await Filtered(Filter("priceCurrency", "USD"), Filter("price", "500000", "100000"))).Ids);
            Assert.Equal(0, (await Filtered(Filter("priceCurrency", "EUR"), Filter("price", "100000", "500000"))).TotalCount);
            Assert.Equal(12, (await Filtered(Filter("priceCurrency", "USD"), Filter("price", "cheap", "500000"))).TotalCount);
            Assert.Equal(12, (await Filtered(Filter("priceCurrency"), Filter("price", "100000", "500000"))).TotalCount);
        }

        [Fact]
        public async Task RoomAmountFiveMeansFiveOrMore()
        {
            // Rooms are i mod 7: listings 2 and 9 have 2 rooms, 5 and 12 have 5, and 6 has 6.
            Assert.Equal(new[] { 12, 9, 6, 5, 2 }, (await Filtered(Filter("room_amount", "2", "5"))).Ids);
            Assert.Equal(new[] { 9, 2 }, (await Filtered(Filter("room_amount", "2"))).Ids);
        }

        [Fact]
        public async Task NonNumericLocationOrTypeMatchesNothing()
        {
            Assert.Equal(new[] { 5 }, (await Filtered(Filter("location", "5", "downtown"))).Ids);
            Assert.Equal(0, (await Filtered(Filter("location", "downtown"))).TotalCount);
            Assert.Equal(0, (await Filtered(Filter("type", "house"))).TotalCount);
        }

        [Fact]
        public async Task SortMatchesNamesCaseInsensitivelyAndFallsBackToTheDefaultOrder()
        {
            // The cheapest three are 8, 3 and 11 at 100000, 200000 and 300000. Lowercase desc and
            // the unknown field size both give the default order.
            Assert.Equal(new[] { 8, 3, 11 }, (await Search(new { sort = "OPERATIONprice", direction = "ASC", limit = 3 })).Ids);
            Assert.Equal(new[] { 12, 11, 10 }, (await Search(new { sort = "operationPrice", direction = "desc", limit = 3 })).Ids);
            Assert.Equal(new[] { 12, 11, 10 }, (await Search(new { sort = "size", direction = "DESC", limit = 3 })).Ids);
        }

        [Fact]
        public async Task SkipAndLimitDefaultToZeroAndTen()
        {
            var result = await Search(new { });

            Assert.Equal(12, result.TotalCount);
            // The default order starts at 12 and counts down; limit 10 stops at 3.
            Assert.Equal(Enumerable.Range(3, 10).Reverse(), result.Ids);
        }
    }
}
