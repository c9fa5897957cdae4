/*
 * Exercises the dictionary-category HTTP endpoints and bus topics end to end against the running
 * app and its PostgreSQL database. Each test creates categories and sometimes items with
 * AddCategory and AddItem, then reads them back through the page, list, get and all endpoints and
 * asserts on the returned JSON. Bus tests publish a command and then poll with Eventually until
 * its effect shows over HTTP, while the sync tests await PublishSync for a SyncResult. Failures
 * are checked by error code with AssertError.
 */
using System.Text.Json;
using Npgsql;
using RenneVik.Dictionary.Request;
using RenneVik.Enums;
using RenneVik.Request;

namespace RenneVik.Dictionary.Tests;

public class DictionaryCategoryTests(AppFixture app) : ApiTest(app)
{
    [Fact]
    public async Task Startup_creates_the_tables()
    {
        // Queries information_schema over a separate connection, so the check reads the schema
        // itself rather than an API response.
        await using var connection = new NpgsqlConnection(AppFixture.ConnectionString);
        await connection.OpenAsync();
        // count(*) is a PostgreSQL bigint and comes back as a long, which is why the assertion
        // compares with 2L; the names are compared exactly as written, mixed case included, and
        // both must exist to reach 2.
        var tables = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_name = ANY(@names)", connection);
        tables.Parameters.AddWithValue("names", new[] { "DictionaryCategory", "DictionaryItem" });
        Assert.Equal(2L, await tables.ExecuteScalarAsync());
        // Beyond the tables existing, the all endpoint must answer with a JSON array.
        Assert.Equal(JsonValueKind.Array, (await Get("dictionary-category/all")).ValueKind);
    }

    [Fact]
    public async Task Page_filters_by_code_and_name_and_orders_by_order_then_code()
    {
        // Orders are chosen so that both sort keys matter: "c" and "a" share order 1 and fall back
        // to code, giving a, c, then b with order 2.
        await AddCategory(P + "b", 2);
        await AddCategory(P + "c", 1);
        await AddCategory(P + "a", 1);
        // code = P matches all three codes that begin with P, so this filter is not an exact
        // match; pageIndex starts at 1, and totalCount counts all 3 matches while items holds only
        // the first two.
        var page = await Post("dictionary-category/page", new { pageIndex = 1, pageSize = 2, code = P });
        Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
        Assert.Equal([P + "a", P + "c"], Values(page.GetProperty("items")));
        // Page 2 of size 2 holds only the third sorted row.
        Assert.Equal([P + "b"], Values((await Post("dictionary-category/page", new { pageIndex = 2, pageSize = 2, code = P })).GetProperty("items")));
        // With no paging fields, items are still returned, and adding a name narrows the code
        // match to the single category named P + "c".
        Assert.Equal([P + "c"], Values((await Post("dictionary-category/page", new { code = P, name = P + "c" })).GetProperty("items")));
    }

    [Fact]
    public async Task List_filters_by_name()
    {
        await AddCategory(P + "x");
        await AddCategory(P + "y");
        // list answers with a bare array rather than a page object, so Values is applied to the
        // response directly.
        Assert.Equal([P + "y"], Values(await Post("dictionary-category/list", new { name = P + "y" })));
    }

    [Fact]
    public async Task Get_gives_one_category()
    {
        var id = await AddCategory(P);
        // AddCategory returns the new id, which get takes as a query parameter.
        Assert.Equal(P, (await Get($"dictionary-category/get?id={id}")).GetProperty("name").GetString());
    }

    [Fact]
    public async Task Set_updates_an_existing_id()
    {
        var id = await AddCategory(P);
        // Passing an existing id makes set update that row; set answers with a JSON boolean.
        Assert.True((await Post("dictionary-category/set", new { id, name = P + "new", code = P, notes = "n" })).GetBoolean());
        var category = await Get($"dictionary-category/get?id={id}");
        Assert.Equal(P + "new", category.GetProperty("name").GetString());
        Assert.Equal("n", category.GetProperty("notes").GetString());
    }

    [Fact]
    public async Task Set_rejects_a_used_name_or_code()
    {
        var id = await AddCategory(P);
        await AddCategory(P + "2");
        // D3001 is raised for a clash on either field alone: first a taken name with a fresh code,
        // then a fresh name with a taken code.
        await AssertError("D3001", HttpMethod.Post, "dictionary-category/set", new { name = P, code = P + "3" });
        await AssertError("D3001", HttpMethod.Post, "dictionary-category/set", new { name = P + "3", code = P });
        // An update is checked as well: giving the existing id the name of the other category
        // fails.
        await AssertError("D3001", HttpMethod.Post, "dictionary-category/set", new { id, name = P + "2", code = P });
    }

    [Fact]
    public async Task SetStatus_disables_a_category()
    {
        var id = await AddCategory(P);
        // The new flag is visible on a later get.
        Assert.True((await Post("dictionary-category/set-status", new { id, isDisabled = true })).GetBoolean());
        Assert.True((await Get($"dictionary-category/get?id={id}")).GetProperty("isDisabled").GetBoolean());
    }

    [Fact]
    public async Task Delete_takes_the_category_and_its_values_out_of_every_list()
    {
        var id = await AddCategory(P);
        await AddItem(id, P + "v");
        // Deletion uses the HTTP DELETE verb through Send.
        Assert.True((await Send(HttpMethod.Delete, $"dictionary-category/delete?id={id}")).GetBoolean());
        // After the delete, neither the category nor its item shows in the category list, the item
        // list, the all tree or list-by-category, so deleting a category also removes its items
        // from every one of these reads.
        Assert.Empty(Values(await Post("dictionary-category/list", new { code = P })));
        Assert.Empty(Values(await Post("dictionary-item/list", new { code = P })));
        Assert.DoesNotContain(P, Values(await Get("dictionary-category/all")));
        Assert.Empty(Values(await Get($"dictionary-item/list-by-category?code={P}")));
        // Deleting the same id again fails with D1002 instead of succeeding a second time.
        await AssertError("D1002", HttpMethod.Delete, $"dictionary-category/delete?id={id}");
    }

    [Fact]
    public async Task All_gives_each_category_with_its_values_in_order()
    {
        var id = await AddCategory(P);
        // Items get orders 1, 0, 1; sorted by order then code this gives c (0), then a and b (both
        // 1) by code.
        await AddItem(id, P + "b", 1);
        await AddItem(id, P + "c", 0);
        await AddItem(id, P + "a", 1);
        // all returns every category in the database, so the test picks out its own by code;
        // Single also fails if that code appears twice.
        var category = (await Get("dictionary-category/all")).EnumerateArray().Single(c => c.GetProperty("code").GetString() == P);
        Assert.Equal([P + "c", P + "a", P + "b"], Values(category.GetProperty("children")));
    }

    [Fact]
    public async Task Sync_adds_updates_and_deletes_and_publishes_its_result()
    {
        // Wraps PublishSync for the category sync topic: businessId 0 creates a row, a known id
        // updates it and isDeleted true deletes it.
        Task<SyncResult> Sync(long businessId, bool isDeleted, string name) =>
            PublishSync("RenneVik.Dictionary.DictionaryCategory:Sync", businessId, isDeleted, new SetDictionaryCategoryRequest { Name = name, Code = P });

        var added = await Sync(0, false, P);
        Assert.Equal(SyncStatus.Success, added.SyncStatus);
        // The returned BusinessId is the id of the created category, usable with get.
        Assert.Equal(P, (await Get($"dictionary-category/get?id={added.BusinessId}")).GetProperty("name").GetString());
        Assert.Equal(SyncStatus.Success, (await Sync(added.BusinessId, false, P + "new")).SyncStatus);
        Assert.Equal(P + "new", (await Get($"dictionary-category/get?id={added.BusinessId}")).GetProperty("name").GetString());
        Assert.Equal(SyncStatus.Success, (await Sync(added.BusinessId, true, P)).SyncStatus);
        Assert.Empty(Values(await Post("dictionary-category/list", new { code = P })));
    }

    [Fact]
    public async Task Bus_commands_do_what_their_http_twins_do()
    {
        // Each bus step is followed by Eventually, polling over HTTP until the effect appears.
        await Publish("RenneVik.Dictionary.DictionaryCategory:Set", new SetDictionaryCategoryRequest { Name = P, Code = P });
        await Eventually(async () => (await Post("dictionary-category/list", new { code = P })).GetArrayLength() == 1);
        // Publish gives no id back, so the new category's id is read from the list.
        var id = (await Post("dictionary-category/list", new { code = P }))[0].GetProperty("id").GetInt64();
        await Publish("RenneVik.Dictionary.DictionaryCategory:SetStatus", new SetStatusDictionaryCategoryRequest { Id = id, IsDisabled = true });
        await Eventually(async () => (await Get($"dictionary-category/get?id={id}")).GetProperty("isDisabled").GetBoolean());

        // Item commands go to the DictionaryItem topics, using the category created above.
        await Publish("RenneVik.Dictionary.DictionaryItem:Set", new SetDictionaryItemRequest { CategoryId = id, Name = P, Code = P, Value = "1" });
        await Eventually(async () => (await Post("dictionary-item/list", new { code = P })).GetArrayLength() == 1);
        var itemId = (await Post("dictionary-item/list", new { code = P }))[0].GetProperty("id").GetInt64();
        await Publish("RenneVik.Dictionary.DictionaryItem:SetStatus", new SetStatusDictionaryItemRequest { Id = itemId, IsDisabled = true });
        await Eventually(async () => (await Get($"dictionary-item/get?id={itemId}")).GetProperty("isDisabled").GetBoolean());
        await Publish("RenneVik.Dictionary.DictionaryItem:Delete", new KeyDictionaryItemRequest { Id = itemId });
        await Eventually(async () => (await Post("dictionary-item/list", new { code = P })).GetArrayLength() == 0);

        // The category is deleted last, after its item is already gone.
        await Publish("RenneVik.Dictionary.DictionaryCategory:Delete", new KeyDictionaryCategoryRequest { Id = id });
        await Eventually(async () => (await Post("dictionary-category/list", new { code = P })).GetArrayLength() == 0);
    }
}
